/*
 * Holds the state for a text menu: a list view of up to ten item/value string pairs and a pop-up
 * message with an active flag. ta_menu creates one of each and exposes them as public fields, so
 * callers read and write this state directly. The list view's two arrays are kept in step, because
 * ClearList replaces both and each scroll shifts both by one slot. Dispose on PopUp and TAListView
 * drops their string references and stops finalization, and their finalizers call that same
 * Dispose.
 */
using System;

namespace TELLAVEL
{
    public class ta_menu : IDisposable
    {
        public TAListView ListView;
        public PopUp      PopUp;

        public ta_menu()
        {
            ListView = new TAListView();
            PopUp    = new PopUp();
        }

        ~ta_menu() { }

        public void Dispose() { }
    }

    public class PopUp : IDisposable
    {
        #region Public Fields

        public String PopUpMessage;
        public String PopUpMessageItem;
        public String PopUpMessageValue;
        public bool   PopUpActive;

        #endregion Public Fields

        #region Private Fields

        private bool disposed = false;

        #endregion Private Fields

        #region Public Methods

        /// <summary>
        /// Resets to an inactive pop-up with empty strings, not null ones, unlike Dispose, which
        /// sets them to null.
        /// </summary>
        public void PopUpEnd()
        {
            this.PopUpActive = false;
            this.PopUpMessage = "";
            this.PopUpMessageItem = "";
            this.PopUpMessageValue = "";
        }

        #endregion Public Methods

        #region Destructors

        ~PopUp()
        {
            Dispose();
        }

        #endregion Destructors

        #region Public Methods

        public void Dispose()
        {
            // The disposed flag makes repeat calls, including the one from the finalizer, do
            // nothing.
            if (!disposed)
            {
                PopUpMessage = null;
                PopUpMessageItem = null;
                PopUpMessageValue = null;
                GC.SuppressFinalize(this);
                disposed = true;
            }
        }

        #endregion Public Methods
    }

    public class TAListView : IDisposable
    {
        #region Public Fields

        public bool    ListViewActive;
        public bool    ShowValues;
        public bool    EditItem;
        public bool    PopupStyle;
        public Int32   UsedItems;
        public Int32   ActiveItem;

        public String  ListViewHeader;
        public Int32   ListViewItemNum;
        public Int32   ListViewItemMax;
        public String[] ListViewItems;
        public String[] ListViewValues;

        #endregion Public Fields

        #region Private Fields
        private bool disposed = false;
        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Both arrays start with ten null slots, and the scroll methods index exactly ten.
        /// </summary>
        public TAListView()
        {
            this.ListViewItems  = new String[10];
            this.ListViewValues = new String[10];
        }

        #endregion Public Constructors

        #region Destructors

        ~TAListView()
        {
            Dispose();
        }

        #endregion Destructors

        #region Public Methods

        public void Dispose()
        {
            if (!disposed)
            {
                ListViewHeader = null;
                // After this the scroll methods throw on the null arrays until ClearList allocates
                // new ones.
                ListViewItems = null;
                ListViewValues = null;
                GC.SuppressFinalize(this);
                disposed = true;
            }
        }

        #endregion Public Methods

        #region Public Methods

        public void ClearList()
        {
            ListViewItems  = new String[10];
            ListViewValues = new String[10];
        }

        public void ScrollUp()
        {
            // Copies from the top down so each slot is read before it is overwritten: slot 8 goes
            // to 9 first and slot 0 to 1 last. Slot 0 keeps its old value, and the old entry in
            // slot 9 is lost.
            for(int i = 0; i < 9; i++)
            {
                this.ListViewItems[9 - i]  = this.ListViewItems[8 - i];
                this.ListViewValues[9 - i] = this.ListViewValues[8 - i];
            }
        }

        public void ScrollDown()
        {
            // Copies from the bottom up: slot 1 goes to 0 first and slot 9 to 8 last. Slot 9 keeps
            // its old value, and the old entry in slot 0 is lost.
            for(int i = 0; i < 9; i++)
            {
                this.ListViewItems[i]  = this.ListViewItems[i + 1];
                this.ListViewValues[i] = this.ListViewValues[i + 1];
            }
        }

        #endregion Public Methods
    }
}
