/*
 * Team list control that fills a ListView from Teams, setting each team's indent image and margin
 * from its HNo level. Any selection of a team, by the user or by code, becomes a TeamSelectChanged
 * event with that team's id and name. Its other methods select teams by code (by index, first,
 * last, by id, or the current team again), all working through the ListView's SelectedIndex.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Effects;
using DravoNor.FB.ApeosPlus.CardsR.Web;

namespace DravoNor.FB.ApeosPlus.CardsR
{
    /// <summary>
    /// TeamListControl.xaml の相互作用ロジック
    /// </summary>
    public partial class TeamListControl : UserControl
    {
        public delegate void TeamSelectChangedEventHandler(object sender, TeamListSelectChangeEventArgs e);
        public event TeamSelectChangedEventHandler TeamSelectChanged;

        public TeamListControl()
        {
            InitializeComponent();
            ListView.SelectionChanged += ListView_SelectionChanged;
        }

        // 表示チームのセット
        public void SetTeams(Teams teams)
        {
            // The old source and items are cleared and the list is disabled while the new
            // collection is built, then enabled again.
            ListView.ItemsSource = null;
            ListView.Items.Clear();
            ListView.IsEnabled = false;

            var obcItemList = new ObservableCollection<Team>();
            foreach (var team in teams)
            {
                // The passed Team objects are changed in place: levels 1 and 2 get the down image
                // with different left margins; level 3 gets only a size and margin; any other
                // level is left unchanged.
                if (team.HNo == 1)
                {
                    team.HImg = "images/btn_down.png";
                    team.HImgSize = 15;
                    team.HImgMargin = "3 0 0 0";
                }
                else if (team.HNo == 2)
                {
                    team.HImg = "images/btn_down.png";
                    team.HImgSize = 15;
                    team.HImgMargin = "20 0 0 0";
                }
                else if (team.HNo == 3)
                {
                    team.HImgSize = 15;
                    team.HImgMargin = "28 0 0 0";
                }
                obcItemList.Add(team);
            }
            ListView.ItemsSource = obcItemList;
            ListView.IsEnabled = true;
        }

        /// <summary>
        /// 表示しているチーム数を取得
        /// </summary>
        public int TeamsCount
        {
            get
            {
                // Counts as zero while no source has been set, even though Items may exist.
                if(ListView.ItemsSource == null)
                {
                    return 0;
                }
                return ListView.Items.Count;
            }
        }

        /// <summary>
        /// チームが1件以上存在しているか
        /// </summary>
        public bool HasTeams
        {
            get
            {
                return TeamsCount > 0;
            }
        }

        /// <summary>
        /// 強制的に指定リストインデックスを選択状態にする
        /// </summary>
        /// <param name="listIndex">選択させるリストの0オリジンインデックスを指定</param>
        public void ChangeSelectedIndex(int listIndex)
        {
            ListView.SelectedIndex = listIndex;
            // A negative index clears the selection and skips scrolling; otherwise the item is
            // brought into view.
            if (listIndex >= 0)
            {
                object newActivateItem = ListView.Items[listIndex];
                ListView.ScrollIntoView(newActivateItem);
            }
        }

        /// <summary>
        /// 強制的に先頭のチームを選択状態にする
        /// </summary>
        public void SelectFirstTeam()
        {
            ChangeSelectedIndex(HasTeams ? 0 : -1);
        }

        /// <summary>
        /// 強制的に最後のチームを選択状態にする
        /// </summary>
        public void SelectLastTeam()
        {
            // With no teams this gives -1, which clears the selection.
            ChangeSelectedIndex(TeamsCount - 1);
        }

        public void ReSelect()
        {
            // If nothing is selected, -1 is set twice and no event follows.
            int selectedIndex = ListView.SelectedIndex;
            //強制的に再検索を行うために一旦選択インデックスを解除
            ListView.SelectedIndex = -1;
            //再度選択していたインデックスを選択する
            ListView.SelectedIndex = selectedIndex;
        }

        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = (sender as ListView).SelectedItem as Team;
            // When the selection is cleared, SelectedItem is null and no event is raised.
            if (item != null)
            {
                if (TeamSelectChanged != null)
                {
                    var teamSelectChangeArgs = new TeamListSelectChangeEventArgs(item.Id, item.Name);
                    TeamSelectChanged(this, teamSelectChangeArgs);
                }
            }
        }

        /// <summary>
        /// 指定したチームをチーム一覧から探し、もし存在すれば選択状態にする
        /// </summary>
        /// <param name="teamId"></param>
        /// <returns></returns>
        public bool SelectTeam(long teamId)
        {
            bool success = false;
            // The search is done only when a handler is attached; otherwise nothing is selected
            // and false is returned.
            if (TeamSelectChanged != null)
            {
                string teamName = "";
                for(int i=0;i<ListView.Items.Count;++i)
                {
                    Team t = (Team)ListView.Items[i];
                    if(t!=null && t.Id == teamId)
                    {
                        teamName = t.Name;
                        ChangeSelectedIndex(i);
                        break;
                    }
                }
                // Success depends on a non-empty name being found; the event is then raised here
                // with the id and name that were found.
                if (!teamName.Equals(string.Empty))
                {
                    success = true;
                    var teamSelectChangeArgs = new TeamListSelectChangeEventArgs(teamId, teamName);
                    TeamSelectChanged(this, teamSelectChangeArgs);
                }
            }
            return success;
        }
    }
}
