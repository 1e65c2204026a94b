using System.Collections.Generic;
using System.Xml.Linq;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Hibernation Manager
    /// </summary>
    class HibernationManager : Singleton<HibernationManager>
    {
        /// <summary>
        /// Registers a hibernator with a unique key.
        /// </summary>
        /// <param name="key">the unique key</param>
        /// <param name="hibernator">the hibernator</param>
        public static void Register(object key, IHibernationManager hibernator)
        {
            // Keys are stored by their ToString() value, so two different objects with the same
            // text overwrite each other. A null key throws.
            Instance._hibernators[key.ToString()] = hibernator;
        }

        /// <summary>
        /// Removes a hinbernator with the specified key.
        /// </summary>
        /// <param name="key">the unique key</param>
        /// <returns></returns>
        public static bool Remove(object key)
        {
            return Instance._hibernators.Remove(key.ToString());
        }

        /// <summary>
        /// Find the hibernator that has hibernated some document.
        /// </summary>
        /// <param name="doc">the document to search with</param>
        /// <returns>the hibernator that knows how to hibernate the document</returns>
        public static IHibernationManager FindHibernatorOf(IDocumentControl doc)
        {
            // Dictionary order is not defined, so if several hibernators claim the same document,
            // which one is returned is arbitrary.
            foreach (IHibernationManager hiber in Instance._hibernators.Values)
            {
                if (hiber.IsHibernatorOf(doc))
                    return hiber;
            }
            return null;    // not found
        }

        public static string GetHibernatorKeyOf(IDocumentControl doc)
        {
            foreach(var pair in Instance._hibernators)
            {
                if (pair.Value.IsHibernatorOf(doc))
                    return pair.Key.ToString();
            }

            return null;
        }

        public static string GetHibernatorKey(IHibernationManager manager)
        {
            foreach (var pair in Instance._hibernators)
            {
                if (pair.Value == manager)
                    return pair.Key.ToString();
            }

            return null;
        }
        
        /// <summary>
        /// Returns every hibernator that can edit the item's descriptor, not only the default
        /// editor. The result is never null.
        /// </summary>
        public static IEnumerable<IHibernationManager> EnumHibernatorsFor(IItemBase item)
        {
            List<IHibernationManager> managers = new List<IHibernationManager>();

            foreach (IHibernationManager hiber in Instance._hibernators.Values)
            {
                if(hiber.IsEditorFor(item.Descriptor))
                    managers.Add(hiber);
            }

            return managers;
        }

        /// <summary>
        /// Creates a hibernation that represents the supplied document.
        /// </summary>
        /// <param name="doc">the document control</param>
        /// <returns>hibernated data</returns>
        public static IHibernatedContent CreateHibernation(IDocumentControl doc)
        {
            if (doc == null)
                return null;

            IHibernationManager hiber = FindHibernatorOf(doc);
            if (hiber != null)
                return hiber.CreateHibernation(doc);
            return null;
        }

        /// <summary>
        /// Create a hibernation that re-presents an XML hibernation.
        /// </summary>
        /// <param name="xml">the XML node</param>
        /// <returns>hibernated data</returns>
        public static IHibernatedContent CreateHibernation(XElement xml)
        {
            // Find a hibernation manager that can re-present this XML
            return Instance._hibernators[xml.Name.ToString()].CreateHibernation(xml);
        }

        public static IHibernatedContent CreateDefaultEditorFor(IItemBase prs, object parameter = null)
        {
            // Find a hibernation manager that can re-present this param and item
            foreach (IHibernationManager hiber in Instance._hibernators.Values)
            {
                // The first hibernator that claims to be the default editor wins, and the search
                // order follows the dictionary.
                if (hiber.IsDefaultEditorFor(prs))
                    return hiber.CreateHibernation(prs, parameter);
            }

            return null;
        }

        #region Data

        private Dictionary<object, IHibernationManager> _hibernators = new Dictionary<object, IHibernationManager>();

        #endregion
    }
}
