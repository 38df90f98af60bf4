using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Windows.Forms;

using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Dialogs;

namespace Sony.RaldaVo.MediaMgr.UI.Resolver
{
	/// <summary>
	/// Resolver provides functionality to attempt to 
	/// find missing media objects on disk.
	/// </summary>
	public class OfflineMediaResolver
	{
	    //---------------------constructor and intializers-----------------------
	    public OfflineMediaResolver()
	    {
	    }
	    
	    //---------------------public methods------------------------------------
		public IList ResolveItems(IList items)
		{
		    bool uiShown=false;
            // Calls the overload below and drops the flag saying whether UI was shown.
            return (ResolveItems(items, out uiShown));
		}
		
		/// <summary>
		/// ResolveItems returns the items that exist on disk.
		/// When items do not exist on disk, the user is shown
		/// a dialog box that allows them to "fix-up" the path for the missing files.
		/// </summary>
		/// <param name="items">List of IItem to be resolved.</param>
		/// <param name="wasUIDisplayed">True if the resolve process had to display a user interface.</param>
		/// <returns>An IList of resolved items.</returns>
		public IList ResolveItems(IList items, out bool wasUIDisplayed)
		{
    		ResourceFactory factory = ResourceFactory.GetInstance(); // get resource localized strings...
            MediaMgrController controller = MediaMgrController.GetInstance();
		    
		    // check if the resolver is being called in a library without source files
		    // in that situation - we cannot fuzzy-find.
		    if (controller.MediaLibraryManager.GetActiveLibrary() == controller.MediaLibraryManager.GetReferenceLibrary()) 
		    {
                MessageBoxCustom.Show(controller.AppFrameWindow, 
                    factory.GetString("omrReferenceLibraryNotice"), 
                    factory.GetString("msgBoxTitle"), 
                    MessageBoxCustomButtons.OK, 
                    MessageBoxCustomIcon.Information);
		        wasUIDisplayed=true;
		        items.Clear();
		        return (items);
		    }
		        
		    wasUIDisplayed=false;
		    
            // Items are compared by reference here and in the Remove calls below.
            IList iMissed = new ArrayList();

            foreach(IItem item in items)
            {
                if (! File.Exists(item.FullPath))
                    iMissed.Add(item);
            }
            
            // if some items are missing - launch the UI...
            if(iMissed.Count > 0)
            {
                using (UIOMRMatchUp dlg = new UIOMRMatchUp(iMissed))
                {
                    // Set before ShowDialog so the flag is true even if the user cancels.
                    wasUIDisplayed = true;
                    if(DialogResult.OK==dlg.ShowDialog(controller.AppFrameWindow))
                    {
                        // resolve offline files items
                        OfflineResolverWorker resolveTask = new OfflineResolverWorker(dlg.OMRItems);
                        using (GenericProgress taskFeedback = new GenericProgress(resolveTask,string.Empty)) 
                        {
                            taskFeedback.Text = factory.GetString("offlineResolveProgressTitle");
                            // Queues the worker before the modal progress dialog opens; ShowDialog
                            // returns when the work ends, so the result lists are read only after
                            // that.
                            controller.AddWorkerToQueue(resolveTask,false,string.Empty);
                            taskFeedback.ShowDialog(controller.AppFrameWindow);
                            
                            // display failed list if we have some...
                            if (resolveTask.FailedOMRItems.Count > 0)
                            {
                                // The capacity assumes about 200 characters per failed path; it
                                // only sizes the buffer.
                                StringBuilder paths = new StringBuilder(200 * resolveTask.FailedOMRItems.Count);
                                foreach (OMRItem omr in resolveTask.FailedOMRItems)
                                {
                                    paths.Append(omr.OfflineItem.FullPath);
                                    paths.Append('\n');
                                }
                                string banner = factory.GetString("offlineFailedItems");
                                bool dontShow = false;
                                MessageBoxCustom.Show(controller.AppFrameWindow, 
                                    banner, 
                                    factory.GetString("msgBoxTitle"), 
                                    paths.ToString(), 
                                    null,
                                    ref dontShow,
                                    MessageBoxCustomButtons.OK , 
                                    MessageBoxCustomIcon.Warning, 
                                    MessageBoxCustomMode.AllowResize);

                            }
                            
                            // make sure main window is refreshed...
                            controller.RequestMediaLibraryRefresh(false,resolveTask.LibraryChanges);
                            
                            if (resolveTask.OnlineOMRItems.Count > 0)
                            {
                                // remove online items from failed list...
                                IList toRefresh = new ArrayList();
                                foreach (OMRItem omr in resolveTask.OnlineOMRItems)
                                {
                                    // Relocated items leave iMissed, so only items still missing
                                    // are removed from the result below.
                                    iMissed.Remove(omr.OfflineItem);
                                    toRefresh.Add(omr.OfflineItem);
                                }
                                controller.RefreshItems(toRefresh);
                            }
                            
                            // compute result and return to caller...
                            IList resultSet = new ArrayList(items);
                            foreach (IItem item in iMissed)
                            {
                                resultSet.Remove(item);
                            }
                            return (resultSet);
                        }
                    }
                    else
                    {
                        // On cancel, every missing item is left out of the result.
                        IList resultSet = new ArrayList(items);
                        foreach (IItem item in iMissed)
                        {
                            resultSet.Remove(item);
                        }
                        return (resultSet);
                    }
                }
            }
            // Returned as-is when nothing is missing; the caller gets its own list back.
            return (items);
		}
	}
}
