/*
 * Shows one page of an exam's questions as answer rows, with a header row giving the question type
 * and page display. BuildList picks the current exam group and page from the view model,
 * normalizes page numbers that run past either end of a group, and rebuilds the rows. The bottom
 * nav buttons change PageNumber and rebuild the page. Message subscriptions let the answer row
 * controls and the drawing pad write changed questions back into the view model's Questions array,
 * and let the answer card jump to a chosen question. Leaving the page saves answer time when
 * needed and drops every subscription.
 */
using System;
using BrireRel.Model;
using Xamarin.Forms;
using BrireRel.ViewModels;
using BrireRel.Helpers;
using BrireRel.CustomControls;
using System.Threading.Tasks;
using System.Linq;

namespace BrireRel.Pages
{
	public class AnswerCardPage:BaseContentPage
	{
		/// <summary>
		/// Cleared and refilled on every BuildList call, so it only ever holds the header row plus
		/// the current page's question rows.
		/// </summary>
		private StackLayout _layout;
		private QuestionViewModel _viewModel;
		/// <summary>
		/// Computed once in InitializeComponents and passed to every row control, so all pages
		/// share the same row height.
		/// </summary>
		private double rowHeight;
		private Label _label_pageNumber;

		public AnswerCardPage (QuestionViewModel viewModel)
		{
			_viewModel = viewModel;
			this.BindingContext = _viewModel; 
      		InitializeNavbar(_viewModel.ExamName);
			InitializePopup ();	
			InitializeComponents ();
			RegisterMessage ();
		}

		/// <summary>
		/// Mirrors each subscription in SubscribeMessage, so RegisterMessage can run again without
		/// stacking duplicate handlers.
		/// </summary>
		private void UnSubscribeMessage(){
			MessagingCenter.Unsubscribe<TrueFalseListview,Question> (this, ConstantValue.MSG_QUESTION_TRUEFALSE);
			MessagingCenter.Unsubscribe<SingleSelectionListView,Question> (this, ConstantValue.MSG_QUESTION_SINGLE_SELECTION);
			MessagingCenter.Unsubscribe<DrawingPadViewModel,Question> (this, ConstantValue.MODAL_DRAWING_SAVE);
			MessagingCenter.Unsubscribe<DrawingPadViewModel,Question> (this, ConstantValue.MODAL_DRAWING_DELETE);
			MessagingCenter.Unsubscribe<ShortAnswerListView,Question> (this, ConstantValue.MSG_QUESTION_SELECT_PIC);
			MessagingCenter.Unsubscribe<SquareAnswerListView,Question> (this,ConstantValue.MSG_QUESTION_ANSWER_CARD_ID); 
		}

		private void SubscribeMessage(){
			MessagingCenter.Subscribe<TrueFalseListview,Question> (this, ConstantValue.MSG_QUESTION_TRUEFALSE, (sender, data) => {
				UpdateMessageQuestion(data);
			});
			MessagingCenter.Subscribe<SingleSelectionListView,Question> (this, ConstantValue.MSG_QUESTION_SINGLE_SELECTION, (sender, data) => {
				UpdateMessageQuestion(data);	
			});
			MessagingCenter.Subscribe<DrawingPadViewModel,Question> (this, ConstantValue.MODAL_DRAWING_SAVE, (sender, data) => {
				UpdateMessageQuestion(data);
			});
			MessagingCenter.Subscribe<DrawingPadViewModel,Question> (this, ConstantValue.MODAL_DRAWING_DELETE, (sender, data) => {
				UpdateMessageQuestion(data);
			});
			MessagingCenter.Subscribe<ShortAnswerListView,Question> (this, ConstantValue.MSG_QUESTION_SELECT_PIC, (sender, data) => {
				UpdateMessageQuestion(data);
			});

			// Jumps to the page holding the question picked on the answer card, instead of storing
			// an update like the other five handlers.
			MessagingCenter.Subscribe<SquareAnswerListView,Question> (this,ConstantValue.MSG_QUESTION_ANSWER_CARD_ID, (sender, data) => {  						
					try{
						var indexArray = -1;
						var pageIndex = 0;
						var GroupId = 0;
						// The loop never breaks, so if a question ID appears in several groups,
						// the last matching group wins.
						foreach (var group in _viewModel.ExamGroups) {
							//find question index
							indexArray = Array.FindIndex (group.Questions.ToArray (), q => q.ID == data.ID); 
							if (indexArray != -1) {
								//根据题目位置算出页码
								pageIndex = (int)Math.Ceiling ((decimal)(indexArray + 1) / (decimal)_viewModel.PageSize);
								GroupId = group.Id;
							}

						}
							// If the ID is found nowhere, GroupId and pageIndex stay 0, and
							// BuildList then turns page 0 of group 0 into group 0, page 1.
							if(_viewModel.CurrentExamGroupID!= GroupId || _viewModel.PageNumber!=pageIndex){
									_viewModel.CurrentExamGroupID = GroupId;
									_viewModel.PageNumber = pageIndex;
									BuildList ();
							}             
					}catch(Exception){
						// CurrentExamGroupID is left unchanged here, and BuildList sets the
						// question type again from that group's QuestionType.
						_viewModel.CurrentPageQuestionType = EnumQuestionType.单选;
						_viewModel.PageNumber = 1;
						BuildList ();
					}
			});
		}

		protected override void RegisterMessage ()
		{
			UnSubscribeMessage ();
			SubscribeMessage ();
		}

		/// <summary>
		/// Linear scan by ID that replaces only the first match, and does nothing when no question
		/// has that ID.
		/// </summary>
		private void UpdateMessageQuestion(Question q){
			for (int i = 0; i < _viewModel.Questions.Length; i++) {
				if(q.ID == _viewModel.Questions[i].ID){
					_viewModel.Questions[i] = q;
					break;
				}            
			}
		}

		private void InitializeComponents ()
		{
			_layout = new StackLayout{Orientation=StackOrientation.Vertical,
				HorizontalOptions=LayoutOptions.FillAndExpand,VerticalOptions=LayoutOptions.StartAndExpand,
				Padding=0,Spacing=0
			};

			// One extra row is reserved for the header, e.g. a 640 screen with a 50 nav bar and
			// PageSize 9 gives 540/10 = 54.
			rowHeight = (Utility.ScreenHeight- (2*ConstantValue.NAV_BAR_HEIGHT))/(_viewModel.PageSize +1);	
			// First throws when ExamGroups is empty, and Enum.Parse (case-insensitive) throws when
			// QuestionType is not an EnumQuestionType name.
			var first = _viewModel.ExamGroups.First ();
			_viewModel.CurrentPageQuestionType =(EnumQuestionType) Enum.Parse (typeof(EnumQuestionType),first.QuestionType,true);
 
			BuildList ();
				
			// The bottom nav is pinned to the parent's bottom edge, and _layout fills the space
			// between the two nav bars.
			_page_layout.Children.Add (BuildBottomNav (),
							Constraint.Constant (0), Constraint.RelativeToParent ((parent) => {
				return parent.Height - ConstantValue.NAV_BAR_HEIGHT; }),
						Constraint.RelativeToParent ((parent) => {
							return parent.Width; }), Constraint.Constant (ConstantValue.NAV_BAR_HEIGHT));

			_page_layout.Children.Add (_layout,
								Constraint.Constant (0), Constraint.Constant (ConstantValue.NAV_BAR_HEIGHT),
								Constraint.RelativeToParent ((parent) => { return parent.Width; }), 
								Constraint.RelativeToParent ((parent) => { return parent.Height- 2* ConstantValue.NAV_BAR_HEIGHT; }));

			Content = _popupLayout;
	}
			
		private View BuildBottomNav(){
			var navbar = new QuestionNavbar (true, false,string.Empty);

			// PageNumber may go past the group's last page, and BuildList then moves on to the
			// next group before answers are saved.
			navbar.RightClick += async (sender, e) => {								
								_viewModel.PageNumber++;
								BuildList ();	
								await _viewModel.SaveQuestions();		
			};

			navbar.LeftClick += async (sender, e) => {	
                _viewModel.PageNumber--;
				BuildList ();
				await _viewModel.SaveQuestions();
			};

			navbar.AnswerSheetClick+= async (sender, e) => {
					await Navigation.PushAsync (new AnswerSheetPage(_viewModel));
			};

			return navbar.BuildControls ();
		}

		private void BuildList(){
			// The background task only sets IsLoading, and all paging and view work runs on the
			// main thread because it touches the UI.
			Task.Factory.StartNew (() => { 				
 					_viewModel.IsLoading = true;						
					Device.BeginInvokeOnMainThread (() => {
						
						// Going back before page 1 steps to the group whose Id is one less and
						// opens its last page. For example, 12 questions with PageSize 5 gives
						// page 3. Below Id 0 it resets to group 0, page 1.
						while (_viewModel.PageNumber <=0) {
																									
							_viewModel.CurrentExamGroupID -=1;
							
							if(_viewModel.CurrentExamGroupID >=0)
							_viewModel.PageNumber = (int)Math.Ceiling ((decimal)_viewModel.ExamGroups.Where (e=>e.Id==_viewModel.CurrentExamGroupID)
														.FirstOrDefault().Questions.Count () / (decimal)_viewModel.PageSize);				
							else{
								_viewModel.CurrentExamGroupID = 0;
								_viewModel.PageNumber = 1;
								break;
							}								
					}

					var questions = _viewModel.ExamGroups.Where (e=>e.Id==_viewModel.CurrentExamGroupID).FirstOrDefault().Questions
											 .Skip ((_viewModel.PageNumber - 1) * _viewModel.PageSize)
						                     .Take (_viewModel.PageSize);			
				// set up the right question group
					var index = 0;
					// An empty page means the number ran past this group, so the next Id is tried
					// from page 1.
					while(questions.Count ()==0){
						_viewModel.CurrentExamGroupID +=1;					

									// Past the highest Id, it clamps to the last group's last page
									// and alerts. The questions sequence is not recomputed, so it
									// stays empty and the earlier rows remain on screen.
									if(_viewModel.CurrentExamGroupID > _viewModel.ExamGroups.Max(e=>e.Id)){
										_viewModel.CurrentExamGroupID = _viewModel.ExamGroups.Max(e=>e.Id);
										_viewModel.PageNumber = (int)Math.Ceiling ((decimal)_viewModel.ExamGroups.Where (e=>e.Id==_viewModel.CurrentExamGroupID)
																					.FirstOrDefault().Questions.Count () / (decimal)_viewModel.PageSize);	
										DisplayAlert (ConstantValue.LABEL_EXAM, "这已经是最后一页", ConstantValue.LABEL_CONFIRM);
									break;}

									_viewModel.PageNumber =1;
									questions = _viewModel.ExamGroups.Where (e=>e.Id==_viewModel.CurrentExamGroupID).FirstOrDefault().Questions
										 						.Skip ((_viewModel.PageNumber - 1) * _viewModel.PageSize)
						                                        .Take (_viewModel.PageSize);
					} 

					var item = _viewModel.ExamGroups.Where (e=>e.Id==_viewModel.CurrentExamGroupID).FirstOrDefault();
					// The page's question type always comes from the current group, so the type
					// set by the message handler is overwritten here.
					_viewModel.CurrentPageQuestionType =(EnumQuestionType) Enum.Parse (typeof(EnumQuestionType),item.QuestionType,true);
			if (questions.Count () > 0) {		
					
				this._layout.Children.Clear ();							

				 Label questionTypeLabel = new Label { Text = _viewModel.CurrentPageQuestionType.ToString (), TextColor = ConstantValue.TEXT_GRAY, FontSize = ConstantValue.SIZE_LARGE, 
							VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.StartAndExpand,HeightRequest=rowHeight -1 };
                _label_pageNumber = new Label { Text = _viewModel.TotalCardPageNumberDisplay, TextColor = ConstantValue.TEXT_GRAY, FontSize = ConstantValue.SIZE_LARGE, 
                            HorizontalOptions = LayoutOptions.End, VerticalTextAlignment = TextAlignment.Center,HeightRequest=rowHeight -1 };

                _layout.Children.Add (new StackLayout{Children={
                            new StackLayout{
						    Padding = new Thickness(ConstantValue.PADDING_VALUE, 0, ConstantValue.PADDING_VALUE, 0),
						    HorizontalOptions = LayoutOptions.FillAndExpand,VerticalOptions=LayoutOptions.CenterAndExpand,
                           	Orientation=StackOrientation.Horizontal,Children={questionTypeLabel, _label_pageNumber}
                    	},Utility.DrawLine (ConstantValue.BG_LIGHT_GRAY, Utility.ScreenWidth, 1)
                    	},
                        HeightRequest=rowHeight ,Spacing=0
                	});

							switch (_viewModel.CurrentPageQuestionType) {
		
							case EnumQuestionType.单选:										
				
									foreach (var question in questions) {	
											index ++;											
											// The shown number continues across pages. For
											// example, the second question on page 3 with PageSize
											// 5 is index 2 + 10 = 12. Rows are editable only until
											// the exam is submitted.
											var layout = new SingleSelectionListView(question,true,rowHeight,!_viewModel.IsSubmitted,index+(_viewModel.PageNumber -1)* _viewModel.PageSize);
 										    _layout.Children.Add (layout.AnswerView);
								}								
										
									break;
		
								case EnumQuestionType.多选:										
			
									foreach (var question in questions) {
											index ++;											
											// Multiple choice reuses the single-selection row,
											// with the flag set to false where single choice
											// passes true.
											var layout = new SingleSelectionListView(question,false,rowHeight,!_viewModel.IsSubmitted,index+(_viewModel.PageNumber -1)* _viewModel.PageSize);
 		 									_layout.Children.Add (layout.AnswerView);
									}									
									break;
		
								case EnumQuestionType.判断:									
				
									foreach (var question in questions) {
											index ++;											
											var layout = new TrueFalseListview(question,rowHeight,!_viewModel.IsSubmitted,index+(_viewModel.PageNumber -1)* _viewModel.PageSize);
											_layout.Children.Add (layout.AnswerView);
									}									
									break;
							
		
								// Fill-in and essay questions share the same row type, which is
								// given Navigation.
								case EnumQuestionType.填空: 
								case EnumQuestionType.问答:
										
				
									foreach (var question in questions) {		
											index ++;										
											var layout = new ShortAnswerListView(question,rowHeight,this.Navigation,!_viewModel.IsSubmitted,index+(_viewModel.PageNumber -1)* _viewModel.PageSize);
											_layout.Children.Add (layout.AnswerView);
									}																					
			
									break;								
						}						

					}							
					// Set on the main thread after the rows are built, so loading ends only once
					// the page is complete.
					_viewModel.IsLoading = false;					
				});
			});			
		}

		protected override void OnAppearing(){
			base.OnAppearing ();
		}

		protected override void OnDisappearing(){
			base.OnDisappearing ();
			}

		protected override  void BackTap_Tapped (object sender, EventArgs e)
		{
			// Leave runs before the base handling, so the time save starts and the subscriptions
			// are removed before the page goes.
			Leave ();
			base.BackTap_Tapped (sender, e);
		}
		protected override bool OnBackButtonPressed ()
		{
			Leave ();
			return base.OnBackButtonPressed ();
		}
		// The leaving work of the back arrow and the hardware back alike.
		void Leave ()
		{			
			// Answer time is saved only for an unsubmitted exam with a time limit. The save runs
			// as a fire-and-forget task.
			if(!_viewModel.IsSubmitted && _viewModel.LimitSeconds!=0){
					//save answer time
					Task.Factory.StartNew(async()=>{
						await _viewModel.ExecuteSaveAnswerTimeCommand ();

					});
			}

			// After this, the page no longer reacts to answer or drawing messages, even if it
			// stays alive on the stack.
			UnSubscribeMessage ();
		}
	}
}
