using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.ProjectCheck
{
    /// <summary>
    /// This class is not part of persistent architecture. 
    /// External user should check the validity of the project key and validation keys.
    /// This class stores them for further transfer when user click [OK] button and stop tracking.
    /// </summary>
    public class ProjectKeyRegistry
    {
        public class Key
        {
            public readonly string ProjectKey;
            public readonly ProjectEncryptionType EncryptionType;

            public Key(string projectKey, ProjectEncryptionType encryptionType)
            {
                ProjectKey = projectKey;
                EncryptionType = encryptionType;
            }
        }

        /// <summary>
        /// One entry per user or group name; a name that is added again replaces the earlier key.
        /// </summary>
        private Dictionary<string, Key> _registry = new Dictionary<string, Key>();

        public void AddKey(string user, string projectKey, ProjectEncryptionType encryptionType)
        {
            this._registry[user] = new Key(projectKey, encryptionType);
        }

        /// <summary>
        /// Returns null for an unknown name instead of throwing.
        /// </summary>
        public Key GetKey(string user)
        {
            Key item = null;
            _registry.TryGetValue(user, out item);

            return item;
        }

        public void SetControllerKeyForGroup(string group, Controller controller)
        {
            Key key = GetKey(group);

            if (key == null)
            {
                // A group with no registered key cannot be configured, so this stops before the
                // controller is touched.
                throw new ApplicationException(String.Format(LocalResources.StringTable.StrMissingKeyForGroupX, group));
            }

            // Controller, Oem and User map to the controller, OEM and user key;
            // any other type falls back to the controller key type.
            controller.SetProjectKey(
                key.ProjectKey, 
                key.EncryptionType == ProjectEncryptionType.Controller 
                    ? PROJECT_ENCRYPTION.KeyType_t.ControllerKey 
                    : key.EncryptionType == ProjectEncryptionType.Oem 
                        ? PROJECT_ENCRYPTION.KeyType_t.OemKey 
                        : key.EncryptionType == ProjectEncryptionType.User 
                            ? PROJECT_ENCRYPTION.KeyType_t.UserKey 
                            : PROJECT_ENCRYPTION.KeyType_t.ControllerKey   // default should be consistent with the FW
                );
        }

        public int Count
        {
            get
            {
                return this._registry.Count;
            }
        }

        public List<string> Users
        {
            get
            {
                // A copy of the names taken now; later changes to the registry do not change this
                // list.
                return _registry.Keys.ToList();
            }
        }
    }
}
