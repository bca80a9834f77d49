/*
 * Shows members in a ListView with a GridView and reports selection and scrolling to its owner.
 * SetMembers replaces the list with an ObservableCollection of members, or a disabled placeholder
 * row when there are none, and addMembers appends to that collection. Choosing a row raises
 * MemberSelectChanged with the member's id and name. Scrolling down to the end raises
 * ScrolledToMemberListBottom.
 */
using DravoNor.FB.ApeosPlus.CardsR.Web;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;

namespace DravoNor.FB.ApeosPlus.CardsR
{
    /// <summary>
    /// Interaction logic for MemberListControl.xaml
    /// </summary>
    public partial class MemberListControl : UserControl
    {

        public MemberListControl()
        {
            InitializeComponent();

            ListView.SelectionChanged += ListView_SelectionChanged;

        }

        public delegate void MemberSelectChangedEventHandler(object sender, MemberListSelectChangeEventArgs e);
        public event MemberSelectChangedEventHandler MemberSelectChanged;

        public delegate void ScrolledToMemberListBottomEventHandler(object sender);
        public event ScrolledToMemberListBottomEventHandler ScrolledToMemberListBottom;

        public void SetMembers(Members members)
        {
            // ItemsSource is cleared first because WPF does not allow changing Items directly
            // while an ItemsSource is set.
            ListView.ItemsSource = null;
            ListView.Items.Clear();
            ListView.IsEnabled = false;

            GridView gv = ListView.View as GridView;


            if (members == null || members.Count == 0)
            {
                // The placeholder goes straight into Items, so ItemsSource stays null and
                // MembersCount reports 0 for it.
                ListView.Items.Add(new Member() { Name = Properties.Resources.ItemTextAsMemberNotFound });
                gv.Columns[0].Width = 300;
                return;
            }

            ObservableCollection<Member> oc = new ObservableCollection<Member>();

            foreach (Member member in members)
            {
                oc.Add(member);
            }

            ListView.ItemsSource = oc;
            gv.Columns[0].Width = 180;
            gv.Columns[1].Width = 300;
            ScrollTop();
            ListView.IsEnabled = true;

        }

        public void addMembers(Members members)
        {
            GridView gv = ListView.View as GridView;

            if (members == null || members.Count == 0)
            {
                return;
            }

            // Appends to the collection that SetMembers put in place, and the ObservableCollection
            // updates the view as each item is added.
            ObservableCollection<Member> oc = ListView.ItemsSource as ObservableCollection<Member>;

            foreach (Member member in members)
            {
                oc.Add(member);
            }

            ListView.ItemsSource = oc;

            ListView.IsEnabled = true;

        }

        public int MembersCount
        {
            get
            {
                // A null ItemsSource means the list is empty or shows only the placeholder row.
                if (ListView.ItemsSource == null)
                {
                    return 0;
                }

                return ListView.Items.Count;
            }
        }

        public bool HasMembers
        {
            get
            {
                return (MembersCount > 0);
            }
        }

        public int GetListIndexOfMemberId(long memberId)
        {

            // The HasMembers check stops the search from matching the placeholder row's Id.
            if (HasMembers)
            {
                // This is a linear scan that returns the first matching position, or -1 if no
                // member has that id.
                for (int i = 0; i < ListView.Items.Count; i++)
                {
                    if (((Member)ListView.Items[i]).Id == memberId)
                    {
                        return i;
                    }
                }
            }

            return -1;
        }
        public void ChangeSelectedIndex(int listIndex)
        {

            // Setting SelectedIndex fires SelectionChanged, so MemberSelectChanged can be raised
            // from here. An index of -1 clears the selection and skips scrolling.
            ListView.SelectedIndex = listIndex;

            if (listIndex >= 0)
            {
                object item = ListView.Items[listIndex];
                if (ListView.IsFocused == false)
                {
                    ListView.Focus();
                }
                ListView.ScrollIntoView(item);
            }

        }

        public void ScrollTop()
        {
            if (ListView.Items.Count > 0)
            {
                object item = ListView.Items[0];
                ListView.ScrollIntoView(item);
            }
        }

        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Member member = (sender as ListView).SelectedItem as Member;

            // SelectedItem is null when the selection is cleared, so no event is raised then.
            if (member != null)
            {
                //選択が変わったらイベントを発生させる
                if (MemberSelectChanged != null)
                {
                    MemberListSelectChangeEventArgs mlscEventArgs = new MemberListSelectChangeEventArgs(member.Id, member.Name);
                    MemberSelectChanged(this, mlscEventArgs);
                }
            }
        }

        public void UnSelectAllList() 
        {
            this.ListView.UnselectAll();
        }

        private void ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // The event fires only when scrolling down reaches the end. For example, with extent
            // 1000 and viewport 300, an offset of 700 gives 1000 >= 1000, so it fires. Scrolling
            // up never fires it.
            if ((e.VerticalChange > 0) && ((e.VerticalOffset + e.ViewportHeight) >= e.ExtentHeight))
            {
                if (ScrolledToMemberListBottom != null)
                {
                    ScrolledToMemberListBottom(this);
                }
            }
        }
    }
}
