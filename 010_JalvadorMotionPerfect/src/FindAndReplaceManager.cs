/*
 * Routes find, find-selected, replace and replace-all commands from any WPF window to whichever
 * text provider is active in the main window, and all of them use one shared set of search
 * parameters. The static constructor binds every command to class-level handlers, and Instantiate
 * exists only to force that constructor to run. Each operation first rejects an empty search
 * string and then looks up the active provider. It then records the search and replace strings in
 * most-recently-used history lists and hands the actual work to the provider. Separate
 * project-wide methods walk the program items of a project and gather results from each item that
 * can search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Handles the find and replace functionality for the MotionPerfect app.
    /// </summary>
    public static class FindAndReplaceManager
    {
		#region -- Constants --

		/// <summary>
		/// Soft cap on project-wide matches: FindAllInProject stops visiting further programs once
		/// the running total exceeds this. Each provider's whole batch is added before the check,
		/// so the list can end above 1024.
		/// </summary>
		public const int MaxMatchesCont = 1024;

		#endregion

		#region -- Search --

		/// <summary>
		/// Search options shared by all commands, extending the base text parameters with a
		/// direction flag and a validity check.
		/// </summary>
		public class SearchParams : FindReplaceTextParams
		{
			#region -- Properties --

			private bool _searchUp;
			public bool SearchUp
			{
				get
				{
					return _searchUp;
				}
				set
				{
					if (value != _searchUp)
					{
						_searchUp = value;
						// Notification is raised only on a real change, so bound UI is not
						// refreshed when the same value is set again.
						NotifyPropertyChanged("SearchUp");
					}
				}
			}
			
			public bool IsValid
			{
            	get
            	{
            		// Valid means a non-empty search string, which is the same test that guards
            		// FindNext, ReplaceNext and ReplaceAll.
            		return !string.IsNullOrEmpty(SearchString);
            	}
            }

			#endregion
		}

		#endregion

		#region -- Data Members --
		
        /// <summary>
        /// For a ThreadStatic field this initializer runs once, on the thread executing the static
        /// constructor.
        /// </summary>
        [ThreadStatic]
        private static SearchParams _params = new SearchParams();

        /// <summary>
        /// Per-thread history lists are created lazily by the properties below rather than by an
        /// initializer, so every thread that reads them gets its own non-null list.
        /// </summary>
        [ThreadStatic]
        private static ObservableCollectionEx<string> s_searchHistory;

        [ThreadStatic]
        private static ObservableCollectionEx<string> s_replaceHistory;
		
		#endregion

        #region -- Properties --

        public static SearchParams Params
        {
            get { return _params; }
        }

        public static ObservableCollectionEx<string> SearchHistory
        {
	        get
	        {
			    if (s_searchHistory == null)
			    {
				    s_searchHistory = new ObservableCollectionEx<string>();
			    }

	            return s_searchHistory;
    	    }
    	}

		public static ObservableCollectionEx<string> ReplaceHistory
		{
			get
			{
				if (s_replaceHistory == null)
				{
					s_replaceHistory = new ObservableCollectionEx<string>();
				}

				return s_replaceHistory;
			}
		}
		
		#endregion
		
		#region -- Static constructor --
		
		/// <summary>
		/// Bindings are registered at class level on Window, so these commands work in every
		/// window. All seven share Cmd_Find_CanExecute and are therefore enabled only while a
		/// provider is active.
		/// </summary>
		static FindAndReplaceManager()
		{
            CommandManager.RegisterClassCommandBinding(
                typeof(System.Windows.Window),
                new CommandBinding(
                    Commands.Cmd_FindForward,
                    Cmd_FindForward_Execute,
                    Cmd_Find_CanExecute));

            CommandManager.RegisterClassCommandBinding(
                typeof(System.Windows.Window),
                new CommandBinding(
                    Commands.Cmd_FindBackward,
                    Cmd_FindBackward_Execute,
                    Cmd_Find_CanExecute));

            CommandManager.RegisterClassCommandBinding(
                typeof(System.Windows.Window),
                new CommandBinding(
                    Commands.Cmd_FindSelectedForward,
                    Cmd_FindSelectedForward_Execute,
                    Cmd_Find_CanExecute));

            CommandManager.RegisterClassCommandBinding(
                typeof(System.Windows.Window),
                new CommandBinding(
                    Commands.Cmd_FindSelectedBackward,
                    Cmd_FindSelectedBackward_Execute,
                    Cmd_Find_CanExecute));

            CommandManager.RegisterClassCommandBinding(
                typeof(System.Windows.Window),
                new CommandBinding(
                    Commands.Cmd_ReplaceForward,
                    Cmd_ReplaceForward_Execute,
                    Cmd_Find_CanExecute));

            CommandManager.RegisterClassCommandBinding(
                typeof(System.Windows.Window),
                new CommandBinding(
                    Commands.Cmd_ReplaceBackward,
                    Cmd_ReplaceBackward_Execute,
                    Cmd_Find_CanExecute));

            CommandManager.RegisterClassCommandBinding(
                typeof(System.Windows.Window),
                new CommandBinding(
                    Commands.Cmd_ReplaceAll,
                    Cmd_ReplaceAll_Execute,
                    Cmd_Find_CanExecute));
		}
		
		#endregion
		
		#region -- Public static methods --
		
		/// <summary>
		/// Find next text.
		/// </summary>
		/// <param name="forward">Seach direction</param>
        public static bool FindNext(bool forward)
		{
			// Empty search text fails fast, before any provider lookup and without touching
			// history.
			if (string.IsNullOrEmpty(Params.SearchString))
				return false;

			IFindReplaceTextProvider provider = GetActiveProvider();
			if (provider == null)
				return false;
 			
 			// Add to history
 			UpdateHistory(SearchHistory, Params.SearchString);
			
			// The direction comes from the forward argument, not from Params.SearchUp, and the
			// provider receives both.
			return provider.FindNext(Params, forward);
        }
		
		/// <summary>
		/// Finds next text and replaces it with replacement text.
		/// </summary>
		/// <param name="forward">Search direction</param>
        public static bool ReplaceNext(bool forward)
		{
			if (string.IsNullOrEmpty(Params.SearchString))
				return false;

			// Ensure not null
			if (Params.ReplaceString == null)
				Params.ReplaceString = string.Empty;

			IFindReplaceTextProvider provider = GetActiveProvider();			
			// A provider with CanReplace false is treated like a missing provider: nothing is
			// recorded and the result is false.
			if (provider == null || provider.CanReplace == false)
				return false;
 				
 			// Add to history
 			UpdateHistory(SearchHistory, Params.SearchString);
 			// UpdateHistory skips an empty replace string, so replacing with nothing leaves the
 			// replace history unchanged.
 			UpdateHistory(ReplaceHistory, Params.ReplaceString);
 			
			return provider.ReplaceNext(Params, forward);
        }
		
		/// <summary>
		/// Replaces all found occurences of search text with replacement text.
		/// </summary>
        public static void ReplaceAll()
		{
			if (string.IsNullOrEmpty(Params.SearchString))
				return;

			// Ensure not null
			if (Params.ReplaceString == null)
				Params.ReplaceString = string.Empty;

			IFindReplaceTextProvider provider = GetActiveProvider();
			if (provider == null || provider.CanReplace == false)
				return;

 			// Add to history
 			UpdateHistory(SearchHistory, Params.SearchString);
 			UpdateHistory(ReplaceHistory, Params.ReplaceString);
 			
			int numReplacements = provider.ReplaceAll(Params);
			// The message box appears only when something was replaced, so zero replacements give
			// no feedback. For example, 3 replacements formats MsgXOccurencesReplaced with 3.
			if (numReplacements > 0)
			{
				string msg = string.Format(LocalResources.StringTable.MsgXOccurencesReplaced, numReplacements);
				MPMessageBox.Show(MPMessageBox.Outlook.Information, MainWindow.Instance,
					LocalResources.StringTable.MsgReplaceText,
					msg);
			}
		}
		
		/// <summary>
		/// Loads the current text selection (if any) as the search text.
		/// </summary>
		public static void LoadCurrentSelection()
		{
			IFindReplaceTextProvider provider = GetActiveProvider();
			if (provider == null)
				return;
				
			// A null or empty selection keeps the previous search string rather than clearing it.
			string selectedText = provider.SelectedText;
			if (!string.IsNullOrEmpty(selectedText))
			{
				Params.SearchString = selectedText;
			}
		}

		/// <summary>
		/// Gets the current active provider, or null if none.
		/// </summary>
		/// <returns></returns>
		public static IFindReplaceTextProvider GetActiveProvider()
		{
			// Without a main window there is nothing to search, so the result is null.
			MainWindow window = MainWindow.Instance;
			if (window == null)
				return null;

			// First check for an IFindReplaceTextProvider
            if (window.ActiveContent is IFindReplaceTextProvider)
                return window.ActiveContent as IFindReplaceTextProvider;

            // Then check for an IFindReplaceTextProvider on the active document
			IDocumentContainer doc = window.ActiveDocument;
			// This point is reached only when the active content is not itself a provider. A
			// missing document, or a document whose content does not implement the interface, both
			// give null.
			if (doc == null)
				return null;
				
            return doc.Content as IFindReplaceTextProvider;
		}

		/// <summary>
		/// Ensures the static constructor has run.
		/// </summary>
		public static void Instantiate()
		{
		}
		
		#endregion
		
		#region -- Command handlers --
		
		/// <summary>
		/// Can execute Find handler.
		/// </summary>
		public static void Cmd_Find_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Routing stops here so outer elements do not re-evaluate the command. The enabled
			// state tracks only whether a provider is active, not whether the search string is
			// valid.
			e.ContinueRouting = false;
			e.CanExecute = (GetActiveProvider() != null);
		}

		/// <summary>
		/// Execute the referenced "find" function
		/// </summary>
		/// <param name="searchForward">forward search</param>
		/// <param name="loadSelection">load selection into search params</param>
		/// <param name="handler">find function</param>
		private static void ExecuteFind(bool searchForward, bool loadSelection, FindHandler handler)
		{
			// The selection is loaded before the handler runs, so the handler reads the newly
			// selected text from Params.
			if (loadSelection)
				LoadCurrentSelection();
				
			handler(searchForward);
		}
		
		/// <summary>
		/// Execute FindForward handler.
		/// </summary>
        private static void Cmd_FindForward_Execute(object sender, ExecutedRoutedEventArgs e)
        {
	        // Each Execute handler below fixes the direction and whether to load the selection,
	        // then calls ExecuteFind. The bool result of FindNext or ReplaceNext is discarded.
	        ExecuteFind(true, false, FindNext);
        }

		/// <summary>
		/// Execute FindBackwards handler.
		/// </summary>
        private static void Cmd_FindBackward_Execute(object sender, ExecutedRoutedEventArgs e)
        {
	        ExecuteFind(false, false, FindNext);
        }

		/// <summary>
		/// Execute FindSelectedForward handler.
		/// </summary>
        private static void Cmd_FindSelectedForward_Execute(object sender, ExecutedRoutedEventArgs e)
        {
	        ExecuteFind(true, true, FindNext);
        }

		/// <summary>
		/// Execute FindSelectedBackwards handler.
		/// </summary>
        private static void Cmd_FindSelectedBackward_Execute(object sender, ExecutedRoutedEventArgs e)
        {
	        ExecuteFind(false, true, FindNext);
        }
        
		/// <summary>
		/// Execute ReplaceForward handler.
		/// </summary>
        private static void Cmd_ReplaceForward_Execute(object sender, ExecutedRoutedEventArgs e)
        {
	        ExecuteFind(true, false, ReplaceNext);
        }

		/// <summary>
		/// Execute ReplaceBackward handler.
		/// </summary>
        private static void Cmd_ReplaceBackward_Execute(object sender, ExecutedRoutedEventArgs e)
        {
	        ExecuteFind(false, false, ReplaceNext);
        }

		/// <summary>
		/// Execute ReplaceAll handler.
		/// </summary>
        private static void Cmd_ReplaceAll_Execute(object sender, ExecutedRoutedEventArgs e)
        {
	        ReplaceAll();
        }

		#endregion

		#region -- Find in project --

        /// <summary>
        /// Finds all occurences of search text in a project.
		/// </summary>
		/// <param name="search">Search params</param>
        /// <param name="project">The project.</param>
        /// <returns>List of matches.</returns>
        public static List<IFindReplaceResult> FindAllInProject(SearchParams search, Project project)
        {
	        List<IFindReplaceResult> results = new List<IFindReplaceResult>();
			
	        // Emptiness is judged on the regex form of the search rather than SearchString. An
	        // empty pattern gives an empty list here, whereas ReplaceAllInProject returns null in
	        // the same case.
	        if (string.IsNullOrEmpty(search.ToRegexSearchString()))
				return results;

			// Only program items are visited, and each must implement the provider interface and
			// have its Descriptor listed in TargetItemTypes.
			foreach (IProjectItem item in project.Programs)
			{
				IFindReplaceProvider provider = item as IFindReplaceProvider;

				if ((provider != null) &&
					(search.TargetItemTypes.Contains(item.Descriptor)))
				{
					IList<IFindReplaceResult> providerResults = provider.FindAll(search);
					if (providerResults != null)
					{
						results.AddRange(providerResults);

						// The check runs after a whole batch has been added, so the total may pass
						// MaxMatchesCont before the loop stops.
						if (results.Count > MaxMatchesCont)
						{
							break; 
						}
					}
				}
			}

            // Update history
            UpdateHistory(SearchHistory, Params.SearchString);
            // History records the strings held in the shared Params, not those of the search
            // argument.
            UpdateHistory(ReplaceHistory, Params.ReplaceString);

			return results;
		}
		
		/// <summary>
		/// Replaces all occurences of search text in a project.
		/// </summary>
		/// <param name="search">The search.</param>
		/// <param name="project">The project.</param>
		/// <returns>List of replacements, or null if the search string is empty.</returns>
        public static List<IFindReplaceResult> ReplaceAllInProject(SearchParams search, Project project)
        {
            if (string.IsNullOrEmpty(search.ToRegexSearchString()))
                return null;

            List<IFindReplaceResult> results = new List<IFindReplaceResult>();
            // Unlike the find loop, this loop has no match cap. Items whose provider has
            // CanReplace false are skipped.
            foreach (IProjectItem item in project.Programs)
			{
				IFindReplaceProvider provider = item as IFindReplaceProvider;
				
				if ((provider != null) &&
					(search.TargetItemTypes.Contains(item.Descriptor)) && 
					provider.CanReplace)
				{
					List<IFindReplaceResult> providerReplacements = provider.ReplaceAll(search);
					if (providerReplacements != null)
					{
						results.AddRange(providerReplacements);
					}
				}
			}

            UpdateHistory(SearchHistory, Params.SearchString);
            UpdateHistory(ReplaceHistory, Params.ReplaceString);

			return results;
		}

		#endregion

        #region -- Helper methods -- 
        
        /// <summary>
        /// Update the history list
        /// </summary>
        /// <param name="collection">History list</param>
        /// <param name="item">History item</param>
        private static void UpdateHistory(ObservableCollectionEx<string> collection, string item)
        {
            // Null or empty items are ignored. An existing entry moves to the front, and a new
            // entry is appended at the end. Example: [a, b] with b becomes [b, a]; [a, b] with c
            // becomes [a, b, c].
            if (!string.IsNullOrEmpty(item))
            {
                if (collection.Count > 0)
                {
                    int index = collection.IndexOf(item);
                    if (index > 0)
                    {
                        collection.Move(index, 0);
                        return;
                    }
                    else if (index == 0)
                        return;	// already first in list
                }

                collection.Add(item);
            }
        }

        #endregion

		#region -- private class --

		/// <summary>
		/// FindNext and ReplaceNext share this signature, so ExecuteFind can run either one.
		/// </summary>
		delegate bool FindHandler(bool searchForward);

		#endregion
	}
}
