/*
 * Browses one UPnP media server's content directory and keeps the children of the current folder
 * in a SQL_db, loading them on background threads. The constructor selects a root container with
 * ID "0" and starts the first load. SelectFolder and BrowseBack change the selection, push onto or
 * pop a container stack, and restart the load through a thread-pool callback. Each load runs
 * GetItemsContentDirectory, which pages through Browse results, inserts mediaItems into db, raises
 * DataRead after each page unless aborted, and raises ServerLoadCompleted at the end. The abort
 * and aborted flags form a handshake: a navigation call sets abort, waits until the running load
 * reports aborted, then starts the next load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Threading;
using Upnp;
using Linn.Topology;
using TELLAVEL;


namespace TELLAVEL
{
    public class MediaServer
    {
        ModelMediaServer Server;
        mediaItem SelectedContainer;
        /// <summary>
        /// Set by navigation to ask the running load to stop; cleared at the start of each load.
        /// </summary>
        private volatile bool abort;
        /// <summary>
        /// Set by a load as it leaves, so a waiting SelectFolder or BrowseBack can start the next
        /// one; cleared when a load starts.
        /// </summary>
        private volatile bool aborted;
        /// <summary>
        /// Held for the whole of a load, so two loads of this instance never browse or fill db at
        /// the same time.
        /// </summary>
        private Object mutex = new Object();
        /// <summary>
        /// Holds the containers left by SelectFolder as mediaItem objects; BrowseBack pops them in
        /// reverse order.
        /// </summary>
        Stack ContainerStack;
        private Thread thread = null;
        public SQL_db db;
        public event MediaServerDataChanged DataRead;
        public event ServerLoadCompleted ServerLoadCompleted;
        public event MediaServerWriteInLogFile MediaServerWriteInLogFile;

        /// <summary>
        /// Gives an empty string when no container is selected.
        /// </summary>
        public string GetID()
        {
            if (SelectedContainer != null)
            {
                return SelectedContainer.ID;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Page buffer filled by Server.Browse; emptied and replaced at the start of each load and
        /// set to null after each page.
        /// </summary>
        Upnp.DidlLite result;

        public MediaServer(ModelMediaServer dev, string name)
        {
            this.Server = dev;
            this.ContainerStack = new Stack();
            this.db = new SQL_db(name);

            
            try
            {

                if (thread != null)
                {
                    thread.Abort();
                    do
                    {
                    } while (thread.IsAlive);
                }

                // The root is built by hand: ID "0" is the ContentDirectory root object, and the
                // name comes from the device.
                SelectedContainer = new mediaItem();
                SelectedContainer.ID = "0";
                SelectedContainer.Name = dev.Name;
                // The pool callback only creates and starts a dedicated thread, so the constructor
                // returns before any browsing. IsBackground lets the process exit while a load is
                // still running.
                System.Threading.ThreadPool.QueueUserWorkItem(o =>
                   {
                       thread = new Thread(new ThreadStart(GetItemsContentDirectory));

                        thread.IsBackground = true;
                        thread.Start();
                   });
                

            }
            catch (Exception err)
            {
                Linn.UserLog.WriteLine("MediaServer : " + err.ToString());
            }
        }

        private bool GetAbort()
        {
            return this.abort;
        }
        private bool GetAborted()
        {
            return this.aborted;
        }
        public void SetAbort(bool a)
        {
            this.abort = a;
        }
        private void SetAborted(bool a)
        {
            this.aborted = a;
        }

        public string GetSelectedContainerName()
        {
            return SelectedContainer.Name;
        }
        public override string ToString()
        {
            return Server.Name;
        }
        /// <summary>
        /// Does nothing unless Key is in db and its item is a folder. Otherwise the current
        /// container goes on the stack and the chosen one becomes SelectedContainer at once. The
        /// reload then waits on a pool thread until the previous load acknowledges the abort.
        /// </summary>
        public void SelectFolder(string Key)
        {
            if (db.Contains(Key))
            {
                if (db.GetMediaItem(Key).folder == true)
                {
                    ContainerStack.Push(SelectedContainer);
                    SelectedContainer = db.GetMediaItem(Key);
                    System.Threading.ThreadPool.QueueUserWorkItem(o =>
                    {
                        SetAbort(true);
                        // If no load is running, aborted is still true from the last one, so this
                        // wait ends at once.
                        while (!GetAborted())
                        {
                            System.Threading.Thread.Sleep(5);
                        }
                        System.Threading.Thread.Sleep(15);                        
                        db.Clear(SelectedContainer.ID);
                        thread = new Thread(new ThreadStart(GetItemsContentDirectory));
                        thread.IsBackground = true;
                        thread.Start();
                    });

                }
            }
        }
       
        /// <summary>
        /// Returns true when the stack is empty, and then does nothing. Otherwise it schedules the
        /// step back and returns false at once, before the parent is shown.
        /// </summary>
        public bool BrowseBack()
        {
            if (ContainerStack.Count > 0)
            {
                System.Threading.ThreadPool.QueueUserWorkItem(o =>
                 {
                     SetAbort(true);
                     while (!GetAborted())
                     {
                         System.Threading.Thread.Sleep(5);
                     }
                     // Count is checked again because another callback may have popped the stack
                     // between scheduling and running.
                     if (ContainerStack.Count > 0)
                     {
                         SelectedContainer = (mediaItem)ContainerStack.Pop();
                         // A container whose last load ran to the end is not browsed again:
                         // db.GetExistsMediaList is called with its ID and both events are raised
                         // directly. A container whose load was aborted is cleared and loaded
                         // anew.
                         if (SelectedContainer.completed == true)
                         {
                            db.GetExistsMediaList(SelectedContainer.ID);


                            if (DataRead != null)
                            {
                                DataRead();
                            }
                            if (ServerLoadCompleted != null)
                            {
                                ServerLoadCompleted();
                            }
                        }
                        else
                         {
                             db.Clear(SelectedContainer.ID);

                             thread = new Thread(new ThreadStart(GetItemsContentDirectory));
                             thread.IsBackground = true;
                             thread.Start();
                         }
                     }

                 });
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Runs on its own thread. It pages through the container's children with Server.Browse, 35
        /// per request, and advances StartingIndex by the count returned. For example, 80 children
        /// take calls at 0, 35 and 70; the third call returns 10, which ends the loop. With exactly
        /// 70 children, a third call returns 0 and ends it.
        /// </summary>
        private void GetItemsContentDirectory()
        {
            // The container is taken once, so a folder selected meanwhile does not get this
            // load's completed flag.
            mediaItem container = SelectedContainer;
            SetAbort(false);
            SetAborted(false);

            lock (mutex)
            {
                try
                {
                    if (result != null)
                    {
                        result.Clear();
                        result = null;
                    }
                    result = new Upnp.DidlLite();

                    UInt32 StartingIndex = 0;
                    UInt32 RequestedCount = 35;
                    UInt32 NumberReturned, TotalMatches, UpdateID;
                    string browseID;

                    if (container == null)
                    {
                        browseID = "0";
                    }
                    else
                    {
                        browseID = container.ID;
                    }

                    db.MediaList.Clear();
                    WriteInLogFile("HaDaFa : ", browseID);
                    do
                    {
                        NumberReturned = 0;
                        Server.Browse(browseID, StartingIndex, RequestedCount, out result, out NumberReturned, out TotalMatches, out UpdateID);
                        WriteInLogFile("HaDaFa1 : ", browseID + "  /  " + NumberReturned);                            
                        StartingIndex += NumberReturned;

                        // Items are inserted with browseID as their ParentID. Containers become
                        // folder items. audioItems that are not musicTracks use the constructor
                        // without duration, album or artist, and musicTracks use the one that
                        // reads them. Each branch checks abort, so after an abort the rest of the
                        // page is skipped. Items of any other class are dropped.
                        foreach (var item in result)
                        {
                            if (item is Upnp.container && GetAbort() == false)
                            {
                                db.InsertAItems(new mediaItem((Upnp.container)item, browseID));
                            }
                            else if (item is Upnp.audioItem && !(item is Upnp.musicTrack) && GetAbort() == false)
                            {
                                db.InsertAItems(new mediaItem((Upnp.audioItem)item, browseID));
                            }
                            else
                            {
                                if (item is Upnp.musicTrack && GetAbort() == false)
                                   {
                                        db.InsertAItems(new mediaItem((Upnp.musicTrack)item, browseID));
                                   }
                            }

                        }

                        result = null;

                        // DataRead fires once per page, so listeners see the list grow in steps of
                        // up to 35.
                        if (GetAbort() == false && DataRead != null)
                        {
                            DataRead();
                        }

                    }
                    while (RequestedCount == NumberReturned && GetAbort() == false);

                    // completed records whether the whole container was read; BrowseBack uses it
                    // to skip a reload.
                    if (GetAbort() == true)
                    {
                        container.completed = false;
                    }
                    else
                    {
                        container.completed = true;
                    }

                    // aborted must be set on every exit, including the exception paths, or
                    // SelectFolder and BrowseBack would wait forever.
                    SetAborted(true);
                    if (ServerLoadCompleted != null)
                    {
                        ServerLoadCompleted();
                    }
                }
                catch (Linn.ControlPoint.ServiceException e)
                {
                    // In this path the error Description is inserted as a single item that is
                    // neither folder nor music, and DataRead shows it. completed is left unchanged
                    // and ServerLoadCompleted is not raised.
                    WriteInLogFile("HaDaFa_ : ", e.ToString());

                    lock (db)
                    {
                        db.InsertItem(new mediaItem(e.Description));
                    }
                    if (GetAbort() == false && DataRead != null)
                    {
                        DataRead();
                    }
                    SetAborted(true);
                }
                catch (Exception e)
                {
                    // Any other exception is only logged, and only when logging is on; aborted is
                    // still set.
                    WriteInLogFile("HaDaFa_ : ", e.ToString());
                    SetAborted(true);
                }
            }
        }
        /// <summary>
        /// Forwards to MediaServerWriteInLogFile only when GarneTia.MainActivity.SettingsLogFile is
        /// true and a handler is attached; otherwise the message is dropped.
        /// </summary>
        private void WriteInLogFile(string routine,string message)
        {
            if (GarneTia.MainActivity.SettingsLogFile==true)
            {
                if (MediaServerWriteInLogFile != null)
                {
                    MediaServerWriteInLogFile(routine, message);
                }
                
            }
                
        }
    }
}
