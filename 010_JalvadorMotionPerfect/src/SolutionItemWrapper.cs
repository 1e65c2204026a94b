using System;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// The Solution's entry for one controller: the SolutionItem living in its own domain, which
    /// Dispose closes, removes from the solution and unloads.
    /// </summary>
    public class SolutionItemWrapper : IDisposable
    {
        private Solution _solution;

        public SolutionItemWrapper(Solution solution, SolutionItem item)
        {
            if (solution == null)
                throw new ArgumentNullException("solution");
            if (item == null)
                throw new ArgumentNullException("item");
            _solution = solution;
            Item = item;
        }

        public SolutionItem Item { get; private set; }

        public string Item_ProjectPath
        {
            get { return Item == null ? null : Item.ProjectPath; }
        }

        public bool Item_HasMainWindow
        {
            get { return Item != null && Item.HasMainWindow; }
        }

        /// <summary>
        /// The settings cross into the item's domain as their string form, as
        /// Solution.CheckDuplicateConnection passes them.
        /// </summary>
        public void ApplyConnectionSettings(ConnectionSettings settings)
        {
            Item.SetConnectionSettingsFromString(settings == null ? null : settings.ToString());
        }

        public void Dispose()
        {
            if (Item == null)
                return;
            var item = Item;
            Item = null;
            _solution.RemoveItem(this);
            var domain = item.ExecuteInMyContext(si => AppDomain.CurrentDomain);
            item.Dispose();
            AppDomain.Unload(domain);
        }

        public override string ToString()
        {
            if (Item == null)
                return string.Empty;
            // A controller without a project is shown by its connection.
            return Item.HasProjectPath ? Item.ProjectPath : Item.ControllerConnectionInfo;
        }
    }
}
