/*
 * Builds the validation handler used when a project is opened or a new one is about to be created,
 * and reports problems by adding issues to the event args rather than throwing.
 * CreateDefaultValidator makes an instance that holds the project manager and controller, then
 * hands back its ValidateProject method as the handler. In read mode an existing project is
 * checked against the solution for duplicates, against the connected controller's product and
 * program lists, and against the folder content flags. Otherwise the new path is checked for
 * duplicates and for a project in any enclosing folder. Every issue is added with false as
 * AddIssue's second argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary;
using System.IO;


namespace Jalvador.MotionPerfect
{
    public class DefaultProjectValidator
    {
        /// <summary>
        /// The returned delegate keeps the new instance alive, so the manager and controller given
        /// here are the ones used on every validation.
        /// </summary>
        public static EventHandler<ProjectValidationEventArgs> CreateDefaultValidator(IProjectManager projectManager, Controller controller)
        {
            var validator = new DefaultProjectValidator(projectManager, controller);
            return validator.ValidateProject;
        }// createvalidator

        private DefaultProjectValidator( IProjectManager projectManager, Controller controller )
        {
            ProjectManager = projectManager;
            Controller = controller;
        }// c'tor

        public IProjectManager ProjectManager { get; private set; }

        public Controller Controller { get; private set; }

        private void ValidateProject(object sender, ProjectValidationEventArgs args)
        {
            if (args.IsInReadMode)
            {
                // FolderContent is tested as bit flags, so a folder can report both a backup and a
                // current-format file at once.
                bool destinationContainsBackupFile = (args.ProjectFolderContent & FolderContent.ProjectVersionBackup) != FolderContent.None;
                bool destinationContainsV2FormatFile = (args.ProjectFolderContent & FolderContent.ProjectVersion) != FolderContent.None;

                // Items whose IsProject is false get no checks at all in read mode.
                if (args.Project.IsProject)
                {
                    // With no controller an empty string is passed as the path to compare against.
                    if (Solution.Instance.CheckDuplicateProject(args.Project.FileName, Controller != null ? Controller.SolutionItem.ProjectPath : string.Empty))
                    {
                        args.AddIssue(StringTable.ErrProjectIsBeingUsedAlready, false);
                    }

                    // A product mismatch is only reported while the controller is connected; an
                    // offline controller with a different product passes.
                    if (Controller != null && args.Project.ProductName != Controller.ProductName && Controller.IsConnected)
                    {
                        args.AddIssue(string.Format(StringTable.StrController_0_DifferentToProject_1_, Controller.ProductName, args.Project.ProductName), false);
                    }

                    if (ProjectContentDiffersFromController(Controller, args.Project))
                    {
                        args.AddIssue(StringTable.StrProgramsInProjectDoNotMatchThoseOnController, false);
                    }

                    if (destinationContainsBackupFile)// error loading .project from a backup !
                    {
                        args.AddIssue(StringTable.StrCannotLoadABackupLoadCorrespondingProjectFirst, false);
                    }

                    // A missing current-format file flags the project as made by an earlier
                    // version, even when a backup file was also found.
                    if (!destinationContainsV2FormatFile)
                    {
                        args.AddIssue(StringTable.StrProjectIsCreatedByPreviousVersionOfTheSoftware, false);
                    }
                }
            }
            else
            {
                // input is for creating new project
                if (!string.IsNullOrEmpty(args.ProjectPath))
                {
                    if (Solution.Instance.CheckDuplicateProject(args.ProjectPath, Controller != null ? Controller.SolutionItem.ProjectPath : string.Empty))
                    {
                        args.AddIssue(StringTable.ErrProjectIsBeingUsedAlready, false);
                    }

                }

                // The search starts at the parent of the new project's folder, so the folder
                // itself is not counted as an enclosing project.
                string folder = Project.FolderFromFile(args.ProjectPath);
                if (!string.IsNullOrEmpty(folder) && FolderTreeContainsProject(Path.GetDirectoryName(folder)))
                {
                    args.AddIssue(StringTable.StrItIsNotRecommendedToSaveAProjectInSubfolderOfAnotherProject, false);
                }
            }
        }// ValidateProject


        /// <summary>
        /// Walks upward one directory at a time, asking the project manager at each level. For
        /// "C:\a\b" it checks "C:\a\b", then "C:\a", then "C:\", where GetDirectoryName returns
        /// null and the walk ends with false.
        /// </summary>
        private bool FolderTreeContainsProject(string folder)
        {
            if (string.IsNullOrEmpty(folder))
            {
                return false;
            }

            if (ProjectManager.FolderContainsProject(folder))
            {
                return true;
            }

            string dir = Path.GetDirectoryName(folder);
            if (dir == null)
            {
                return false;
            }
            return FolderTreeContainsProject(dir);
        }// FolderTreeContainsProject


        /// <summary>
        /// Compares the PROC0_ONLY_e programs first and the PROC8_ONLY_e programs second, and stops
        /// at the first group that differs. Programs in any other storage are not compared. With no
        /// controller, or one that is not connected, it always reports no difference.
        /// </summary>
        private static bool ProjectContentDiffersFromController(IController controller, IProject project)
        {
            if (controller == null || !controller.IsConnected)
            {
                return false;
            }

            if (CollectionsDifferByCountByName(
                                             from rs in controller.RemoteStates
                                             where rs.Storage == ProgramStorage_t.PROC0_ONLY_e
                                             select rs
                                           ,
                                              from pi in project.Items
                                              where pi.Storage == ProgramStorage_t.PROC0_ONLY_e
                                              select pi
                                           )
               )
            {
                return true;
            }

            return CollectionsDifferByCountByName(
                                             from rs in controller.RemoteStates
                                             where rs.Storage == ProgramStorage_t.PROC8_ONLY_e
                                             select rs
                                           ,
                                              from pi in project.Items
                                              where pi.Storage == ProgramStorage_t.PROC8_ONLY_e
                                              select pi
                                          );
        }// ProjectContentDiffersFromController

        /// <summary>
        /// Two groups count as different when their sizes differ or when too few name-and-type
        /// pairs match. Example: controller {A, B} against project {A, C} gives equal counts of 2
        /// but only 1 match, so 1 &lt; 2 returns true.
        /// </summary>
        private static bool CollectionsDifferByCountByName(IEnumerable<IProjectItemRemoteState> rss, IEnumerable<IProjectItem> pis)
        {
            // The queries are deferred, so each Count call runs the filter over the source again.
            int countrss = rss.Count();
            int countpis = pis.Count();
            if (countrss != countpis)
            {
                return true;
            }

            // Cross join of every remote state with every project item, keeping the remote state
            // whenever both ItemName and Type are equal.
            var union = (
                            from rs in rss
                            from pi in pis
                            where rs.ItemName == pi.ItemName && rs.Type == pi.Type
                            select rs
                        );
            int countunion = union.Count();
            return countunion < countrss || countunion < countpis;
        }// CollectionsDifferByCountByName

    }// DefaultProjectValidator

}// Jalvador.MotionPerfect
