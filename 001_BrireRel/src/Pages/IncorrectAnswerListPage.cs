/*
 * A page that lists questions from the view model's Answers and lets the user filter them with a
 * subject picker and a knowledge picker. The constructor resolves the view model first, because
 * InitializeComponents fills both pickers from its Subjects and KnowledgeGroups and binds the list
 * to its Answers. Loading then starts on a background task that the constructor does not wait for.
 * Each picker change calls RefreshList, which sends both current picker texts to the view model's
 * LoadFilterQuestions. Messages from list cells open a detail page, and messages from the detail
 * view model remove a question and re-run the filter.
 */
using System;
using Xamarin.Forms;
using BrireRel.CustomControls;
using BrireRel.Helpers;
using BrireRel.ViewModels;
using XLabs.Forms.Controls;
using XLabs.Platform.Device;
using Autofac;
using BrireRel.Model;
using System.Threading.Tasks;

namespace BrireRel.Pages
{

    public class IncorrectAnswerListPage : BaseContentPage 
    {
        #region Fields

        private IncorrectAnswerListViewModel _viewModel;
        private Picker _pickerSubject;
        private Picker _pickerKnowledge;
        #endregion 

        #region Constructors   
        public IncorrectAnswerListPage()
        {
            // The view model comes from the app container; the stored instance is used for the
            // whole life of the page.
            using (AppContainer.Container.BeginLifetimeScope())
            {
                _viewModel = AppContainer.Container.Resolve<IncorrectAnswerListViewModel>();
            }
            // Setting the binding context here means the list's ItemsSource binding will read
            // Answers from this view model.
            BindingContext = _viewModel;

            RegisterMessage();
            InitializeNavbar(ConstantValue.LABEL_INCORRECT_ANSWER);
            InitializePopup();
            InitializeComponents();
            // The load is started but not awaited, so the page appears before the data arrives.
            Task.Factory.StartNew(async () =>
                {
                    await LoadList();
                });

        }
        #endregion


        protected override void RegisterMessage()
        {
            base.RegisterMessage();
            MessagingCenter.Subscribe<FavouriteListCell, string[]>(this, ConstantValue.MSG_NAVIGATE_TO_QUESTION_DETAIL, async (sender, data) =>
                {
                    // The detail page gets the whole Answers collection plus the first string from
                    // the message.
                    await Navigation.PushAsync(new IncorrectAnswerDetailPage(_viewModel.Answers, data[0]));
                });
            MessagingCenter.Subscribe<IncorrectAnswerDetailViewModel, FavouriteQuestion>(this, ConstantValue.MSG_REMOVE_FAVOURITE_LIST, (sender, data) =>
                {
                    _viewModel.RemoveFavouriteQuestionLocal(data);
                    // Re-filtering after the local removal keeps the list on the subject and
                    // knowledge the pickers currently show.
                    RefreshList();
                });
        }

        #region Private Methods

        private void InitializeComponents()
        {
            const int width = 100;
            var arrowTrailing = new Image
            {
                Source = "Images/arrow_down",
                Aspect = Aspect.AspectFit,
            };
            var arrowKnowledge = new Image
            {
                Source = "Images/arrow_down",
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.End
            };
            _pickerSubject = new NoBorderPicker
            {
                Title = EnumSchoolMetaType.科目.ToString(),
                WidthRequest = width,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            _pickerKnowledge = new NoBorderPicker
            {
                Title = EnumSchoolMetaType.知识点.ToString(),
                WidthRequest = width,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            foreach (var subject in _viewModel.Subjects)
            {
                _pickerSubject.Items.Add(subject);
            }
            foreach (var knowledgePoint in _viewModel.KnowledgeGroups)
            {
                _pickerKnowledge.Items.Add(knowledgePoint);
            }
            // On iOS the refresh runs when a picker loses focus; on other platforms it runs on
            // each selection change. Both handlers only call RefreshList.
            if (Device.OS == TargetPlatform.iOS)
            {
                _pickerSubject.Unfocused += _pickerSubject_SelectedIndexChanged;
                _pickerKnowledge.Unfocused += _pickerKnowledge_SelectedIndexChanged;
            } else
            {
                _pickerSubject.SelectedIndexChanged += _pickerSubject_SelectedIndexChanged;
                _pickerKnowledge.SelectedIndexChanged += _pickerKnowledge_SelectedIndexChanged;
            }

            var labelLineSeparator = new Label()
            { 
                WidthRequest = 10, 
                HeightRequest = ConstantValue.NAV_BAR_HEIGHT, 
                Text="I",
                TextColor = ConstantValue.TEXT_GRAY,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center};

            var headerLayout = new StackLayout
            { 
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Spacing = 0,
                HeightRequest = ConstantValue.NAV_BAR_HEIGHT*1.5,
                Children ={ _pickerSubject, arrowTrailing ,labelLineSeparator, _pickerKnowledge, arrowKnowledge},
                Padding = new Thickness(ConstantValue.PADDING_VALUE,0,ConstantValue.PADDING_VALUE,0)
            };
            var listQuestion = new ListView
            { 
                ItemTemplate = new DataTemplate(typeof(FavouriteListCell)),
                SeparatorVisibility = SeparatorVisibility.Default, 
                RowHeight = ConstantValue.LIST_VIEW_CELL_HEIGHT
            };
            listQuestion.SetBinding (ListView.ItemsSourceProperty, IncorrectAnswerListViewModel.AnswersPropertyName);


            // The header sits just below the navigation bar and is 1.5 bars tall.
            _page_layout.Children.Add(
                headerLayout,
                Constraint.Constant(0),
                Constraint.Constant(ConstantValue.NAV_BAR_HEIGHT),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => ConstantValue.NAV_BAR_HEIGHT * 1.5));

            // The list starts at 2.5 bar heights so it begins where the header ends. For example,
            // with a bar height of 44 the header spans 44 to 110, and the list runs from 110 to
            // the bottom of the parent.
            _page_layout.Children.Add(
                listQuestion,
                Constraint.Constant(0),
                Constraint.Constant(2.5 * ConstantValue.NAV_BAR_HEIGHT),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height - 2.5 * ConstantValue.NAV_BAR_HEIGHT));
            // The header and list were added to _page_layout, but the page's content is set to
            // _popupLayout.
            Content = _popupLayout;
                
        }

        void _pickerKnowledge_SelectedIndexChanged(object sender, EventArgs e)
        {
            RefreshList();
        }

        void _pickerSubject_SelectedIndexChanged(object sender, EventArgs e)
        {

            RefreshList();
        }

        /// <summary>
        /// Wraps the view model's load so the constructor's background task has a single call to
        /// await.
        /// </summary>
        private async Task LoadList()
        {
            await _viewModel.LoadFavouriteQuestions();
        }
        private void RefreshList()
        {
            // SelectedIndex is -1 while nothing is picked. In that case the filter value is the
            // enum name that was also used as the picker's title, so an untouched picker sends its
            // title text.
            var knowledge = _pickerKnowledge.SelectedIndex == -1 ? EnumSchoolMetaType.知识点.ToString() : _pickerKnowledge.Items[_pickerKnowledge.SelectedIndex];
            var subject = _pickerSubject.SelectedIndex == -1 ? EnumSchoolMetaType.科目.ToString() : _pickerSubject.Items[_pickerSubject.SelectedIndex];
            _viewModel.LoadFilterQuestions(subject, knowledge);
        }
        #endregion


        protected override void OnAppearing()
        {
            // Nothing is reloaded on reappearing; the list changes only through the pickers and
            // the removal message.
            base.OnAppearing();
        }
    }
}
