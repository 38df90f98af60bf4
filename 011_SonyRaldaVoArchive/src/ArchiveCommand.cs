/*
 * Adds a File-category Vegas command that runs an archive. It shows ArchiveDialog to collect the
 * choices, then opens a ProgressDialog and runs the chosen archive type's Invoke while that dialog
 * is shown. The archive type comes from the constructor, or from ArchiveCommandEventArgs when the
 * invoker supplies a non-null one. Progress, finish and abort reports pass through the nested
 * ProgressDelegate, which queues each of them on the progress dialog's dispatcher. Entries are
 * written to a LogFile named after the target project plus a timestamp, and Vegas missing-media
 * events are answered with "ignore" while the progress dialog is open.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Sony.Vegas;
using Sony.RaldaVo.Archive;

namespace Sony.RaldaVo.Archive
{
    public class ArchiveCommand : CustomCommand
    {
        protected readonly Vegas.Vegas m_Vegas;
        protected readonly IArchiveType m_archiveType;

        
        public ArchiveCommand(
            Vegas.Vegas vegas,
            string commandName,
            IArchiveType archiveType)
            : base(CommandCategory.File, commandName)
        {
            CanAddToToolbar = false;
            CanAddToMenu = false;
            CanAddToKeybindings = false;
            m_Vegas = vegas;
            m_archiveType = archiveType;
            // A null archive type gives the generic archive title, and ArchiveDialog then starts
            // on the type-selection page.
            DisplayName = (null == archiveType) ? LocalizedStrings.CommandName_Archive : archiveType.LocalizedTitle;

            AppDomain.CurrentDomain.DomainUnload += new EventHandler(HandleDomainUnload);
        }

        #region Event Handlers
        public void HandleDomainUnload(object sender, EventArgs args)
        {
        }
        #endregion

        protected override void OnInvoked(EventArgs eventArgs)
        {
            // Capture project name
            string projectFilePath = m_Vegas.Project.FilePath;
            // An empty path, or one naming no existing file, becomes null, so an unsaved project
            // counts as having no source file and the dialog keeps its default file name.
            if (projectFilePath != null && (projectFilePath == "" || !File.Exists(projectFilePath)))
            {
                projectFilePath = null;
            }

            // Get the archive type.
            IArchiveType archiveType = m_archiveType;
            if (eventArgs is ArchiveCommandEventArgs)
            {
                ArchiveCommandEventArgs args = (ArchiveCommandEventArgs)eventArgs;
                if (args.ArchiveType != null)
                    archiveType = args.ArchiveType;
            }

            // Get style info from Vegas's color scheme
            AppColors.Initialize();

            ArchiveDialog dialog = new ArchiveDialog(projectFilePath, m_Vegas.Project, archiveType);
            bool? result = dialog.ShowDialog();
            // The wizard sets the dialog result to true only when it finished, so cancelling skips
            // everything below.
            if (result.Value)
            {
                ArchiveChoices choices = dialog.Choices;
                IArchiveType choicesArchiveType = choices.ArchiveType;
                // A finished wizard can still carry a null ArchiveType, for example when no types
                // are registered; then nothing is logged or archived.
                if (null != choicesArchiveType)
                {
                    LogFile logger = new LogFile(m_Vegas, GetLogOutputFile(choices));
                    ProgressDialog progress = new ProgressDialog(choices);
                    IProgressDisplay progressDelegate = new ProgressDelegate(progress);
                    try
                    {
                        logger.AddLogEntry("Archiving " + projectFilePath);
                        logger.AddLogEntry("\tto " + choices.ProjectFile);
                        progress.Finish += delegate
                        {
                            logger.AddLogEntry("Archiving complete.");
                        };

                        progress.ShowLog += delegate
                        {
                            // The log is closed before it is displayed. The outer finally closes
                            // it again once the progress dialog returns.
                            logger.Close();
                            logger.ShowLogAsDialog(LocalizedStrings.Title_Archive_Log);
                        };

                        // The handler is declared as null first so that the lambda can unsubscribe
                        // itself. The archive then starts only on the first visibility change of
                        // the progress dialog, and BeginInvoke queues the work on that dialog's
                        // dispatcher instead of running it inside the event.
                        DependencyPropertyChangedEventHandler action = null;
                        action = delegate(object sender, DependencyPropertyChangedEventArgs e)
                        {
                            progress.IsVisibleChanged -= action;

                            progress.Dispatcher.BeginInvoke(((Action)(() =>
                                {
                                    try
                                    {
                                        choicesArchiveType.Invoke(
                                            choices,
                                            new ArchiveLogger(logger),
                                            progressDelegate);
                                    }
                                    catch (Exception ex)
                                    {
                                        logger.AddLogEntry(ex.ToString());
                                        progressDelegate.Abort();
                                    }
                                })));
                        };
                        progress.IsVisibleChanged += action;

                        MissingMediaEventHandler missingMedia = delegate(object sender, MissingMediaEventArgs args)
                        {
                            // Marks missing media as ignored so that the archive keeps going. The
                            // finally block unhooks this handler once the progress dialog closes,
                            // even after an exception.
                            args.IgnoreMissingMedia = true;
                        };
                        m_Vegas.MissingMedia += missingMedia;
                        try
                        {
                            progress.ShowDialog();
                        }
                        finally
                        {
                            m_Vegas.MissingMedia -= missingMedia;
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.AddLogEntry(ex.ToString());
                        progressDelegate.Abort();
                    }
                    finally
                    {
                        logger.Close();
                        // force media to be reloaded and elements redrawn
                        m_Vegas.UpdateUI();
                    }

                }
            }
        }

        private string GetLogOutputFile(ArchiveChoices choices)
        {
            DateTime now = System.DateTime.Now;
            // Appends a timestamp to the full target path, keeping its extension and padding no
            // field. For example, "C:\A\Proj.veg" at day 5, month 3, 9:07:03 gives
            // "C:\A\Proj.veg,5-3-<year>,9-7-3.log" next to the archive. Two runs within the same
            // second share one name.
            return choices.ProjectFile + "," + now.Day + "-" + now.Month + "-" + now.Year + "," + now.Hour + "-" + now.Minute + "-" + now.Second + ".log";
        }


        /// <summary>
        /// Adapts ProgressDialog to IProgressDisplay. Every report is posted with BeginInvoke and
        /// returns without waiting, so the dialog's properties are changed only on its dispatcher
        /// thread. Cancelled is raised when the dialog raises Cancel.
        /// </summary>
        private class ProgressDelegate : IProgressDisplay
        {
            public ProgressDelegate(ProgressDialog dialog)
            {
                this.dialog = dialog;
                dialog.Cancel += delegate
                {
                    if (null != Cancelled)
                    {
                        Cancelled();
                    }
                };
            }

            #region IProgressDisplay implementation

            public void Dispatch(Action action)
            {
                dialog.Dispatcher.BeginInvoke(action);
            }

            public event CancelledHandler Cancelled;
            public void SetProgress(int overallPercent, int currentPercent, string currentLabel)
            {
                // Label and both percentages are applied together in one queued call, so the
                // dialog never shows a mix of old and new values from a single report.
                dialog.Dispatcher.BeginInvoke(((Action)(() =>
                {
                    dialog.CurrentLabel = currentLabel;
                    dialog.CurrentProgress = currentPercent;
                    dialog.OverallProgress = overallPercent;
                })));
            }
            public void Finish()
            {
                dialog.Dispatcher.BeginInvoke(((Action)(() =>
                {
                    // True marks success; Abort passes false.
                    dialog.MarkFinished(true);
                })));
            }
            public void Abort()
            {
                dialog.Dispatcher.BeginInvoke(((Action)(() =>
                {
                    dialog.MarkFinished(false);
                })));
            }

            #endregion


            private ProgressDialog dialog;
        }
    }
}
