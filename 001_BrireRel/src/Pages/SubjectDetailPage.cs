/*
 * Builds the detail page for one subject: a score chart, exams grouped under headers, and a button
 * that opens answer-card creation. The constructor takes a view model from the Autofac container,
 * sets the subject on it, builds the layout, then loads exams and KDB data in the background. The
 * chart and exam list are added to the layout only after the score list has loaded. While the page
 * is showing, tapping an exam cell loads its questions and pushes a page chosen by the exam's
 * status and type.
 */
using BrireRel.Model;
using BrireRel.ViewModels;
using BrireRel.Helpers;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using OxyPlot.Xamarin.Forms;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Axes;
using BrireRel.CustomControls;
using Autofac;

namespace BrireRel.Pages
{
	public class SubjectDetailPage: BaseContentPage
	{
		SubjectViewModel _viewMode;
		StackLayout _subjectLayout;
		ListView _examList;
		PlotView _subjectChart;

		public SubjectDetailPage (string subjectID, string subjectName)
		{
			using (var scope = AppContainer.Container.BeginLifetimeScope())
			{            
				_viewMode = AppContainer.Container.Resolve<SubjectViewModel> ();
				// The subject is set before the background loads below start.
				_viewMode.SubjectID = subjectID;
				_viewMode.SubjectName = subjectName;
			}

			// Set before InitializeComponents, so the Exams and IsKDB bindings made there resolve
			// against this view model.
			BindingContext = this._viewMode;

			InitializeNavbar (subjectName);
			InitializePopup ();
			InitializeComponents ();

			RegisterMessage ();

			// Nothing waits for this task. GetKdb starts only after GetExams has completed, and
			// both run off the UI thread.
			Task.Factory.StartNew(async delegate 
			{
				await _viewMode.GetExams ();
				await _viewMode.GetKdb ();
			});
		}

		protected override void RegisterMessage(){
			base.RegisterMessage ();
		}

		void BuildChart()
		{
			// The same navbar colour fills the plot background and its border, so the chart looks
			// like part of the navigation bar.
			var color = OxyColor.FromRgb (Convert.ToByte(ConstantValue.NAVBAR_COLOR_R), Convert.ToByte(ConstantValue.NAVBAR_COLOR_G), Convert.ToByte(ConstantValue.NAVBAR_COLOR_B));

			var plotModel = new PlotModel
			{
				PlotAreaBorderColor = color,
				PlotAreaBorderThickness=new OxyThickness(0,0,0,0),
				TextColor=OxyColor.FromRgb (Convert.ToByte(ConstantValue.TEXT_THEME_R), Convert.ToByte(ConstantValue.TEXT_THEME_G), Convert.ToByte(ConstantValue.TEXT_THEME_B)),
				PlotType=PlotType.XY,
				Background = color,
				TitleFontSize = ConstantValue.SIZE_EXTRA_LARGE,
				Padding=new OxyThickness(ConstantValue.PADDING_VALUE),
			};

			// The Y axis opens on the 60 to 100 range. AbsoluteMinimum and AbsoluteMaximum keep
			// panning and zooming within 0 to 100. Device.OnPlatform takes its values in iOS,
			// Android, WinPhone order.
			plotModel.Axes.Add(new LinearAxis {
				Position = AxisPosition.Left,
				Minimum=60,
				Maximum=100,
				TicklineColor=OxyColors.Transparent,
				TickStyle=TickStyle.None,
				IntervalLength=Device.OnPlatform (20,60,60),
				AbsoluteMaximum=100,
				AbsoluteMinimum=0
			});

			// The X axis runs from 1 to 12 to match the point indexes built below. Scores beyond
			// the twelfth plot past AbsoluteMaximum.
			plotModel.Axes.Add(new LinearAxis {
				Position = AxisPosition.Bottom,
				Minimum=1,
				Maximum=12,
				TicklineColor=OxyColors.Transparent,
				TickStyle=TickStyle.None,
				IntervalLength=Device.OnPlatform (20,60,60),
				AbsoluteMaximum=12,
				AbsoluteMinimum=1,
			});

			var series = new LineSeries {
				Color = OxyColor.FromRgb (Convert.ToByte(ConstantValue.TEXT_THEME_R), Convert.ToByte(ConstantValue.TEXT_THEME_G), Convert.ToByte(ConstantValue.TEXT_THEME_B)),
				StrokeThickness = 5,
				InterpolationAlgorithm=InterpolationAlgorithms.CanonicalSpline,
			};

			// Points are numbered from 1 to match the X axis minimum. For example, a ScoreList of
			// [80, 90, 75] gives the points (1,80), (2,90) and (3,75).
			int i = 1;

			foreach (double k in _viewMode.ScoreList) {
				series.Points.Add (new DataPoint (i, k));
				i++;
			}

			plotModel.Series.Add (series);

			// The chart height is 30% of the screen. The button position in InitializeComponents
			// uses the same 0.3 factor.
			_subjectChart = new CustomPlotView () {
				Model = plotModel,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = Utility.ScreenHeight * 0.3,
				BackgroundColor = ConstantValue.NAVIGATION_BAR_COLOR
			};						
		}

		protected override void OnDisappearing ()
		{
			// This pairs with the subscription in OnAppearing, so exam-cell taps are handled only
			// while this page is showing.
			MessagingCenter.Unsubscribe<ExamListCell, string[]> (this, ConstantValue.MSG_REDIRECT_EXAM);

			base.OnDisappearing ();
		}

		void InitializeComponents(){
			_subjectLayout = new StackLayout {
				VerticalOptions=LayoutOptions.StartAndExpand,
				HorizontalOptions=LayoutOptions.FillAndExpand,
				Spacing=0
			};

			// With grouping enabled, each item in Exams is a group whose MonthValue is shown in an
			// ExamListHeader.
			_examList = new ListView {
				ItemTemplate=new DataTemplate(typeof(ExamListCell)),
				IsGroupingEnabled=true,
				GroupDisplayBinding=new Binding("MonthValue"),
				GroupHeaderTemplate = new DataTemplate(typeof(ExamListHeader)),
				HasUnevenRows=true,
				RowHeight=ConstantValue.LIST_VIEW_CELL_HEIGHT,
				SeparatorVisibility = SeparatorVisibility.None
			};

			_examList.SetBinding (ListView.ItemsSourceProperty, SubjectViewModel.ExamsPropertyName);

			var header = new StackLayout {
				HorizontalOptions=LayoutOptions.FillAndExpand,
				VerticalOptions=LayoutOptions.FillAndExpand,
				BackgroundColor=ConstantValue.NAVIGATION_BAR_COLOR,
				HeightRequest=ConstantValue.NAV_BAR_HEIGHT,
				Padding=new Thickness(ConstantValue.PADDING_VALUE,0,0,0)
			};

			header.Children.Add (new Label () {
				Text = ConstantValue.LABEL_EXAM_STATISTICS,
				FontSize=ConstantValue.SIZE_EXTRA_MEDIUM,
				TextColor=ConstantValue.THEME_COLOR
			});

			_subjectLayout.Children.Add (header);

			// The header goes in first. The chart and list are appended on the main thread once
			// the scores arrive, which keeps the order header, chart, list.
			Task.Factory.StartNew(async delegate 
			{
				await _viewMode.GetScoreList();

				Device.BeginInvokeOnMainThread(delegate{
					BuildChart();
					_subjectLayout.Children.Add(_subjectChart);
					_subjectLayout.Children.Add(_examList);
				});
			});

			// The subject layout sits below the navbar and fills the remaining height.
			_page_layout.Children.Add(_subjectLayout,Constraint.Constant (0),Constraint.Constant(ConstantValue.NAV_BAR_HEIGHT),Constraint.RelativeToParent(parent=>parent.Width),Constraint.RelativeToParent (parent=>parent.Height-ConstantValue.NAV_BAR_HEIGHT));

			Button button_createcard = new Button () {
				Style = (Style)Application.Current.Resources [ConstantValue.THEME_BUTTON_STYLE],
				HeightRequest = ConstantValue.BUTTON_HEIGHT_SMALL,
				WidthRequest = 80,
				Text = ConstantValue.LABEL_ANSWERCARD_NEW,
				FontSize = ConstantValue.SIZE_SMALL
			};

			button_createcard.SetBinding (Button.IsVisibleProperty, SubjectViewModel.IsKDBPropertyName);

			button_createcard.Clicked += async (object sender, EventArgs e) => {
				// The button stays disabled until the push completes, so a second tap cannot push
				// another page.
				button_createcard.IsEnabled=false;
				await Navigation.PushAsync (new CreateAnswerCardListPage (_viewMode.SubjectID));
				button_createcard.IsEnabled=true;
			};

			// The button is right-aligned with padding. Its Y value is the chart height plus two
			// NAV_BAR_HEIGHTs (the navbar and the statistics header) plus 5. For example, a screen
			// height of 600 and a NAV_BAR_HEIGHT of 50 give 180 + 100 + 5 = 285.
			_page_layout.Children.Add (button_createcard,				
				Constraint.Constant(Utility.ScreenWidth - 80 - ConstantValue.PADDING_VALUE),
				Constraint.Constant(Utility.ScreenHeight * 0.3 + 2 * ConstantValue.NAV_BAR_HEIGHT + 5),
				Constraint.Constant(80),
				Constraint.Constant(ConstantValue.BUTTON_HEIGHT_SMALL)
			);

			Content = _popupLayout;
		}

		protected override void BackTap_Tapped (object sender, EventArgs e)
		{
			// The exam-submitted subscription is removed here, not in OnDisappearing. It therefore
			// stays active while other pages are pushed on top of this one.
			MessagingCenter.Unsubscribe<QuestionViewModel, string> (this, ConstantValue.MSG_EXAM_SUBMITTED);

			base.BackTap_Tapped (sender, e);
		}

		protected override void OnAppearing ()
		{
			MessagingCenter.Subscribe<QuestionViewModel, string> (this, ConstantValue.MSG_EXAM_SUBMITTED, (QuestionViewModel sender, string data) =>
				{
					_viewMode.UpdateExamStatus(data);
				}
			);

			// The cell sends data[0] as the exam id, data[1] as an EnumExamType name and data[2]
			// as a status label. Enum.Parse throws if data[1] is not a member name.
			MessagingCenter.Subscribe<ExamListCell, string[]> (this, ConstantValue.MSG_REDIRECT_EXAM, async (ExamListCell sender, string[] data) =>
				{								
					var viewModel = new QuestionViewModel(Navigation);

					// IsLoading is cleared on both exit paths: the early return and the end of the
					// handler.
					this._viewMode.IsLoading=true;
					await this._viewMode.ClearExamIndicator(data[0]);
					viewModel.ExamId=data[0];
					await viewModel.LoadQuestion();					
					// Not loaded (the toast told why): nothing to open.
					if(viewModel.Questions==null)
					{
						this._viewMode.IsLoading=false;
						return;
					}
					viewModel.ExamType = (EnumExamType)Enum.Parse(typeof(EnumExamType),data[1]);
					viewModel.PageNumber = 1;
					viewModel.ExamStartTime=DateTime.Now;					
					viewModel.StartTimer();
					viewModel.CurrentExamGroupID=0;

					// A missed exam is forced to NotAnswer, which routes it to the result page
					// below.
					if(data[2]==ConstantValue.LABEL_EXAM_MISSED)
					{
						viewModel.ExamStatus=EnumExamStatus.NotAnswer;
					}

					// Answer is made non-null before any exam page receives the view model.
					if(viewModel.Answer==null)
					{
						viewModel.Answer=new List<string>();
					}

					// Freezed exams only show an alert. Marked and NotAnswer exams open the result
					// page. Every other status opens the detail page for Practice exams and the
					// answer card page for all other types.
					if(viewModel.ExamStatus==EnumExamStatus.Freezed)//收藏练习列表
					{
						await DisplayAlert(ConstantValue.LABEL_EXAM,ConstantValue.ALERT_ERROR_EXAM_COLLECTED,ConstantValue.LABEL_CONFIRM);
					}				
					else if(viewModel.ExamStatus==EnumExamStatus.Marked||viewModel.ExamStatus==EnumExamStatus.NotAnswer)//已阅卷/未作答
					{
						await Navigation.PushAsync(new ExamResultPage(viewModel));
					}
					else
					{
						if(viewModel.ExamType==EnumExamType.Practice)
						{
							await Navigation.PushAsync(new ExamDetailPage(viewModel));
						}
						else{
							await Navigation.PushAsync(new AnswerCardPage(viewModel));
						}
					}	
					
					this._viewMode.IsLoading=false;
			
				}
			);

			base.OnAppearing ();
		}
	}
}
