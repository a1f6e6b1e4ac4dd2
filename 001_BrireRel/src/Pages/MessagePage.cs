/*
 * Lists the user's messages from a MessageViewModel, one MessageListCell per row. While the page
 * is visible it listens for a cell's message id, which it stores and passes to
 * UpdateMessageStatus, and for the view model's refresh message, which reloads the list. Both
 * subscriptions are removed when the page disappears, and the list is loaded every time the page
 * appears.
 */
using Autofac;
using Xamarin.Forms;
using BrireRel.CustomControls;
using BrireRel.Helpers;
using BrireRel.ViewModels;

namespace BrireRel.Pages
{
    /// <summary>
    /// 我的消息: all messages, newest first. Tapping one marks it read and the list reloads.
    /// </summary>
    public class MessagePage : BaseContentPage
    {
        private MessageViewModel _viewModel;

        public MessagePage()
        {
            using (AppContainer.Container.BeginLifetimeScope())
            {
                // Resolved from the root container, so the scope's disposal does not affect it.
                _viewModel = AppContainer.Container.Resolve<MessageViewModel>();
            }
            BindingContext = _viewModel;

            InitializeNavbar(ConstantValue.LABEL_MY_MESSAGE);
            // Runs before InitializeComponents, which shows the page through _popupLayout.
            InitializePopup();
            InitializeComponents();
        }

        void InitializeComponents()
        {
            // With uneven rows, each cell takes its own height instead of a fixed RowHeight.
            var listView = new ListView
            {
                ItemTemplate = new DataTemplate(typeof(MessageListCell)),
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None
            };
            listView.SetBinding(ListView.ItemsSourceProperty, MessageViewModel.MessagesPropertyName);

            _page_layout.Children.Add(listView,
                Constraint.Constant(0),
                Constraint.Constant(ConstantValue.NAV_BAR_HEIGHT),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height - ConstantValue.NAV_BAR_HEIGHT));

            Content = _popupLayout;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Only while shown, so that a cell tap is handled once.
            MessagingCenter.Subscribe<MessageListCell, string>(this, ConstantValue.MSG_MESSAGE_ID, async (sender, id) =>
            {
                _viewModel.SelectedMessageID = id;
                await _viewModel.UpdateMessageStatus();
            });
            // The view model's refresh message makes the list reload.
            MessagingCenter.Subscribe<MessageViewModel, string>(this, ConstantValue.MSG_REFRESH_MESSAGE, async (sender, data) =>
            {
                await _viewModel.LoadMessages();
            });

            // Loads after subscribing, so a refresh sent during the load is still handled.
            await _viewModel.LoadMessages();
        }

        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<MessageListCell, string>(this, ConstantValue.MSG_MESSAGE_ID);
            MessagingCenter.Unsubscribe<MessageViewModel, string>(this, ConstantValue.MSG_REFRESH_MESSAGE);
            base.OnDisappearing();
        }
    }
}
