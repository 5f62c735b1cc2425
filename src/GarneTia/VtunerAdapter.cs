/*
 * Backs an Android list of VTunerItem rows that callers fill through Add, trim through
 * SearchRemove or Clear, and mark as empty through AddNoContent. Most changes to Items are posted
 * to the UI thread through MainEngine.Instance.activity.RunOnUiThread and followed by
 * NotifyDataSetChanged, while Count and the indexer read the list under a lock on the list object.
 * CreateItems has to run first, because Items is null until then. Beyond drawing rows, GetView
 * restores the scroll position after browsing back and queues the next page when a pager row comes
 * into view.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using TELLAVEL;

namespace GarneTia
{
    public class VtunerAdapter : BaseAdapter<VTunerItem>
    {
        private Context context;
        public List<VTunerItem> Items;
        public int maxpos;
        public int minpos;
        public string searchStr = "";

        /// <summary>
        /// Only the context is stored, and GetView hands it to each new ucIntertRadioItem; Items is
        /// not created here.
        /// </summary>
        public VtunerAdapter(Context context, int textViewResourceId)
        {
            WriteInLogFile ("ucVTAda :\t\t\t", "VtunerAdapter");
            this.context = context;
        }
        public void CreateItems()
        {
            // Rows held before this call are dropped without notifying the view.
            Items = new List<VTunerItem>();
        }
        /// <summary>
        /// Shows a single "No Content" row while the list is empty; when rows exist, it removes a
        /// leading placeholder instead.
        /// </summary>
        public void AddNoContent()
        {
            MainEngine mE = MainEngine.Instance;
            VTunerItem placeholder = new VTunerItem();
            placeholder.Name = "No Content";
            placeholder.ItemType = "Placeholder";
            if (Items.Count == 0)
            {
                mE.activity.RunOnUiThread(() =>
                {
                    // Checked again on the UI thread, since an Add queued earlier may already have
                    // put rows in.
                    if (Items.Count == 0)
                    {
                        // Inserted at index 0 because Add and the removal branch only ever look
                        // for the placeholder in the first slot.
                        Items.Insert(0, placeholder);
                        NotifyDataSetChanged();
                    } 
                });
            }
            else
            {
                mE.activity.RunOnUiThread(() =>
                {
                    // Re-checked on the UI thread because the count can change between the check
                    // in AddNoContent and when this runs; a placeholder that is the only row stays.
                    if (Items.Count > 0 && Items[0].ItemType == "Placeholder" && Items.Count > 1)
                    {
                        Items.RemoveAt(0);
                        NotifyDataSetChanged();

                    }
                });
            }
        }
        public void Add(VTunerItem item)
        {
            MainEngine mE = MainEngine.Instance;
            try
            {
                // An item is kept only if it is not already listed and its name matches searchStr.
                // With searchStr "" every non-null name matches; with "jazz", a row named "Smooth
                // Jazz FM" matches through its lowercased name.
                if (!Items.Contains(item) && Search(searchStr,item))
                    mE.activity.RunOnUiThread(() =>
                    {
                        Items.Add(item);

                        // The first real row pushes out a leading placeholder, so "No Content"
                        // never sits beside real rows.
                        if (Items.Count > 0 && Items[0].ItemType == "Placeholder")
                        {
                            Items.RemoveAt(0);
                        }
                        NotifyDataSetChanged();
                    });
            }
            catch (System.Exception exp)
            {
                // When something throws, the item is not added and only its URL is logged.
                WriteInLogFile ("ucVTAda :\t\t\t", "Add :\t\t" + exp.ToString ());
                WriteInLogFile ("ucVTAda :\t\t\t", "Add :\t\t" + item.URL);
            }
        }
        public void Clear()
        {
            WriteInLogFile ("ucVTAda :\t\t\t", "Clear");
            MainEngine.Instance.activity.RunOnUiThread(() =>
            {
                Items.Clear();
                NotifyDataSetChanged();
            });
        }
        /// <summary>
        /// Removes every row whose name contains str, ignoring case, so an empty str empties the
        /// list.
        /// </summary>
        public void SearchRemove(string str)
        {
            WriteInLogFile ("ucVTAda :\t\t\t", "SearchRemove :\t\t" + str);
            List<VTunerItem> toRemove = new List<VTunerItem>();



            // Matches are gathered first and removed afterwards, because removing from a List<T>
            // while enumerating it throws InvalidOperationException.
            foreach (VTunerItem it in Items)
            {
                if (Search(str,it))
                {
                    toRemove.Add(it);
                }
            }

            foreach (var item in toRemove)
            {
                Items.Remove(item);
            }
            // The rows were removed on the calling thread; only the notification is posted to the
            // UI thread.
            MainEngine.Instance.activity.RunOnUiThread(() =>
            {
                NotifyDataSetChanged();
            });
        }
        /// <summary>
        /// Same lookup as the indexer, so a position outside 0..Count-1 throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public VTunerItem Getitem(int position)
        {
            WriteInLogFile ("ucVTAda :\t\t\t", "Getitem :\t\t" + position);
            lock (Items)
            {
                return Items[position];
            }
        }

        /// <summary>
        /// The id is just the position, so a row's id changes whenever rows before it are added or
        /// removed.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override VTunerItem this[int position]
        {
            get
            {
                lock (Items)
                {
                    return Items[position];
                }
            }
        }

        public override int Count
        {
            get
            {
                lock (Items)
                {
                    return Items.Count;
                }
            }
        }
        public void run()
        {

        }
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ucIntertRadioItem v = (ucIntertRadioItem)convertView;
            MainEngine mE = MainEngine.Instance;
            try
            {
                // After browsing back, the last history entry is used once and then popped. For
                // example, with a saved position of 40 and 25 rows the list scrolls to 25, and
                // with 50 rows it scrolls to 40.
                if (mE.VTunerBrowseBack&&mE.vTunerHistory!=null&&mE.vTunerHistory.Count>0)
                {
                    if(Items.Count>=mE.vTunerHistory[mE.vTunerHistory.Count-1].position)
                    {
                        mE.ucInternetRadio.ScrollToPosition(mE.vTunerHistory[mE.vTunerHistory.Count-1].position);
                        mE.vTunerHistory.RemoveAt(mE.vTunerHistory.Count - 1);
                        mE.VTunerBrowseBack = false;
                    }
                    else if(Items.Count<mE.vTunerHistory[mE.vTunerHistory.Count - 1].position)
                    {
                        mE.ucInternetRadio.ScrollToPosition(Items.Count);
                        mE.vTunerHistory.RemoveAt(mE.vTunerHistory.Count - 1);
                        mE.VTunerBrowseBack = false;
                    }
                }

                // A row named "-  -  -" works as a pager: drawing it queues its PageURL in
                // LoadPages and starts a load only if none is running.
                if (Items[position].Name == "-  -  -")
                {
                    // A page that is neither loaded nor queued gets queued.
                    if (!mE.tuneinBrowser.LoadedPages.Contains(Items[position].PageURL))
                    {
                        if (!mE.tuneinBrowser.LoadPages.Contains(Items[position].PageURL))
                        {
                            mE.tuneinBrowser.tunein_pagination_request = true;
                            mE.tuneinBrowser.LoadPages.Add(Items[position].PageURL);
                            if (!mE.tuneinBrowser.IsLoadPage)
                            {
                                mE.tuneinBrowser.GetCurrentPassword(21);

                            }
                        }
                    }
                    else if (mE.tuneinBrowser.LoadedPages.Contains(Items[position].PageURL)
                        && !mE.tuneinBrowser.LoadPages.Contains(Items[position].PageURL))
                    {
                        mE.tuneinBrowser.tunein_pagination_request = true;
                        mE.tuneinBrowser.LoadPages.Add(Items[position].PageURL);
                        if (!mE.tuneinBrowser.IsLoadPage)
                        {
                            mE.tuneinBrowser.GetCurrentPassword(22);

                        }
                    }
                }


                // A recycled view is cast to ucIntertRadioItem, so convertView must be one of
                // those or null.
                if (convertView == null)
                {
                    try
                    {
                        v = new ucIntertRadioItem(context);
                        v.InitElement(Items[position], position);
                    }
                    catch (System.Exception exp)
                    {
                        Linn.UserLog.WriteLine("SetView::Exception -> " + exp);
                        // When building a fresh row fails, null is returned to the list.
                        return null;
                    }
                }
                else
                {
                    v.InitElement(Items[position], position);
                }
            }
            catch (System.Exception exp)
            {
                // Any other failure still returns v, which may be a recycled view left untouched
                // or null.
                WriteInLogFile ("ucVTAda :\t\t\t", "GetView :\t\t" + exp.ToString ());
                WriteInLogFile ("ucVTAda :\t\t\t", "GetView :\t\t" + position);
            }
            return v;
        }


        public bool Search(string str, VTunerItem item)
        {
            try
            {

                // Matches on a lowercased substring; a null Name or str throws inside the try and
                // comes back as false.
                if (item.Name.ToLower().Contains(str.ToLower()))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (System.Exception exp)
            {
                WriteInLogFile ("ucVTAda :\t\t\t", "Search :\t" + exp.ToString ());
                WriteInLogFile ("ucVTAda :\t\t\t", "Search :\t" + item.URL);
                WriteInLogFile ("ucVTAda :\t\t\t", "Search :\t" + str);
                return false;
            }
        }

        #region WriteInLog

        private void WriteInLogFile(string routine, string message)
        {
        }
        #endregion
    }
}
