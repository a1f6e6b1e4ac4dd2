/*
 * Builds a page for creating or editing an answer sheet from an ExamNew. The constructor copies
 * the exam into a CreateAnswerCardViewModel resolved from the Autofac container, then builds the
 * whole layout in code and binds each input to that view model. The form stacks a name, a
 * description, an hour/minute duration editor, a list of question-type rows, and a toggled area
 * that shows either an "add question type" link or a picker with count and score steppers. List
 * cells send delete and edit messages through MessagingCenter; the page moves the picker to the
 * matching type, copies the values into the view model and lets the view model act on them. A
 * shared "rowIndex" application property is reset to 1 for each page and lowered on each delete,
 * and both subscriptions are removed when the back tap is handled.
 */
using Autofac;
using BrireRel.Helpers;
using BrireRel.ViewModels;
using BrireRel.CustomControls;
using System;
using Xamarin.Forms;
using BrireRel.Model;

namespace BrireRel.Pages
{
    //新建答题卡
    public class CreateAnswerCardPage : BaseContentPage
    {
        /// <summary>
        /// View model used as the page's BindingContext; every binding, stepper tap and message
        /// handler reads or writes it.
        /// </summary>
        CreateAnswerCardViewModel _viewModel;
        /// <summary>
        /// Question-type picker. It is only assigned while InitializeComponents builds the detail
        /// block, so the message handlers and tap handlers that set its SelectedIndex rely on the
        /// constructor having finished that step.
        /// </summary>
        NoBorderPicker _picker;

        /// <summary>
        /// Copies the exam's fields into the view model before any control exists, so the bindings
        /// created later show the existing values when an exam is edited.
        /// </summary>
        public CreateAnswerCardPage(ExamNew examNew)
        {
            using (AppContainer.Container.BeginLifetimeScope())
            {
                // Autofac matches a NamedParameter by constructor parameter name, so
                // ConstantValue.PARAMETER_NAVIGATION must equal the parameter name used in the
                // view model's constructor.
                _viewModel = AppContainer.Container.Resolve<CreateAnswerCardViewModel>(
                    new NamedParameter(ConstantValue.PARAMETER_NAVIGATION, this.Navigation)
                );
                //填充数据(编辑)
                _viewModel.ExamName = examNew.Name;
                _viewModel.SubjectId = examNew.SubjectId.ToString();
                // A null detail list becomes an empty collection, so the list view always binds to
                // a non-null ObservableCollection.
                if (examNew.ExamDetail != null)
                {
                    // The ObservableCollection constructor copies the items into a new list, so
                    // adding or removing rows later does not change examNew.ExamDetail itself.
                    _viewModel.ExamDetails = new System.Collections.ObjectModel.ObservableCollection<ExamNewDetail>(examNew.ExamDetail);
                }
                else
                {
                    _viewModel.ExamDetails = new System.Collections.ObjectModel.ObservableCollection<ExamNewDetail>();
                }
                // Total minutes are split with integer division and remainder: 95 minutes gives
                // Hour 1 and Minute 35, and 0 gives 0 and 0, which the page's hint describes as no
                // time limit.
                _viewModel.Hour = examNew.Minites / 60;
                _viewModel.Minute = examNew.Minites % 60;
                // Any fractional part of the stored total is dropped by the cast, so 99.5 would
                // show as 99.
                _viewModel.TotalScore = (int)examNew.TotalValue;
                _viewModel.Description = examNew.Content;
                _viewModel.ExamId = examNew.Id;
            }
            // The context is set on the page before the controls are built; each SetBinding below
            // names a view model property that the children resolve through the inherited
            // BindingContext.
            BindingContext = _viewModel;
            InitializeNavbar(ConstantValue.LABEL_NEW_ANSWER_SHEET);
            InitializeComponents();
            // Subscriptions are registered after InitializeComponents, because that is where
            // _picker is created and both handlers dereference _picker.
            RegisterMessage();
            //每新建一张答题卡，行数都从1开始
            Application.Current.Properties["rowIndex"] = 1;
        }

        /// <summary>
        /// Listens for delete and edit requests from list cells. Both handlers move the picker to
        /// the row's type and then write SelectedQuestionType themselves. On iOS, changing
        /// SelectedIndex from code raises no Unfocused event, so without that write the view model
        /// would keep the old type.
        /// </summary>
        protected override void RegisterMessage()
        {
            base.RegisterMessage();
            // Delete message: arg is the question type as text. DeleteQuestion runs after
            // SelectedQuestionType is set, so it acts on that type. The steppers are then cleared
            // and the shared row counter drops by one, e.g. from 3 to 2. The unboxing cast works
            // because the constructor stored a boxed int under "rowIndex".
            MessagingCenter.Subscribe<CreateAnswerCardListCell, string>(this, ConstantValue.MSG_QUESTION_TYPE_DELETE, (sender, arg) =>
            {
                // An unrecognised type yields -1, which clears the picker selection.
                _picker.SelectedIndex = FetchPickerIndex(arg);
                _viewModel.SelectedQuestionType = arg;
                _viewModel.DeleteQuestion();
                _viewModel.QuestionCount = 0;
                _viewModel.QuestionValue = 0;
                Application.Current.Properties["rowIndex"] = (int)Application.Current.Properties["rowIndex"] - 1;
            });
            // Edit message: arg[0] is the type name, arg[1] the question count and arg[2] the
            // score per question, all as text.
            MessagingCenter.Subscribe<CreateAnswerCardListCell, string[]>(this, ConstantValue.MSG_QUESTION_TYPE_EDIT, (sender, arg) =>
            {
                // On non-iOS platforms this assignment can raise SelectedIndexChanged, whose
                // handler zeroes count and score. The values from the message are written after it
                // so they are not lost.
                _picker.SelectedIndex = FetchPickerIndex(arg[0]);
                _viewModel.SelectedQuestionType = arg[0];
                // int.Parse throws FormatException for non-numeric text, so the sending cell must
                // pass plain integers.
                _viewModel.QuestionCount = int.Parse(arg[1]);
                _viewModel.QuestionValue = int.Parse(arg[2]);
                // Swaps the bottom area from the add link to the detail editor, which is now
                // preloaded with the row's values.
                _viewModel.AddingQuestion = false;
                _viewModel.AddingQuestionDetail = true;
            });
        }

        /// <summary>
        /// Builds the duration editor as a row of minus, hour entry, plus, hour label, minus,
        /// minute entry, plus and minute label, stacked over a hint that 0 means no time limit.
        /// Each stepper image only forwards its taps to the view model; the page itself applies no
        /// limits to the values.
        /// </summary>
        StackLayout BuildMinuteBlock()
        {
            StackLayout minuteBlock = new StackLayout
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal
            };
            var hourLabel = new Label
            {
                Style = (Style)Application.Current.Resources[ConstantValue.THEME_LABEL_STYLE],
                Text = ConstantValue.LABEL_HOUR
            };
            var minuteLabel = new Label
            {
                Style = (Style)Application.Current.Resources[ConstantValue.THEME_LABEL_STYLE],
                Text = ConstantValue.LABEL_MINUTE
            };
            var hourMinus = new Image
            {
                Source = ImageSource.FromFile("Images/icon_minius"),
                Aspect = Aspect.AspectFit,
                WidthRequest = ConstantValue.ICON_HEIGHT,
                HeightRequest = ConstantValue.ICON_HEIGHT
            };
            var hourMinusGT = new TapGestureRecognizer();
            hourMinusGT.Tapped += (sender, e) =>
            {
                _viewModel.MiniusHour();
            };
            hourMinus.GestureRecognizers.Add(hourMinusGT);
            var hourPlus = new Image
            {
                Source = ImageSource.FromFile("Images/icon_plus"),
                Aspect = Aspect.AspectFit,
                WidthRequest = ConstantValue.ICON_HEIGHT,
                HeightRequest = ConstantValue.ICON_HEIGHT
            };
            var hourPlusGT = new TapGestureRecognizer();
            hourPlusGT.Tapped += (sender, e) =>
            {
                _viewModel.PlusHour();
            };
            hourPlus.GestureRecognizers.Add(hourPlusGT);
            var minuteMinus = new Image
            {
                Source = ImageSource.FromFile("Images/icon_minius"),
                Aspect = Aspect.AspectFit,
                WidthRequest = ConstantValue.ICON_HEIGHT,
                HeightRequest = ConstantValue.ICON_HEIGHT
            };
            var minuteMinusGT = new TapGestureRecognizer();
            minuteMinusGT.Tapped += (sender, e) =>
            {
                _viewModel.MinisMinute();
            };
            minuteMinus.GestureRecognizers.Add(minuteMinusGT);
            var minutePlus = new Image
            {
                Source = ImageSource.FromFile("Images/icon_plus"),
                Aspect = Aspect.AspectFit,
                WidthRequest = ConstantValue.ICON_HEIGHT,
                HeightRequest = ConstantValue.ICON_HEIGHT
            };
            var minutePlusGT = new TapGestureRecognizer();
            minutePlusGT.Tapped += (sender, e) =>
            {
                _viewModel.PlusMinute();
            };
            minutePlus.GestureRecognizers.Add(minutePlusGT);
            //输入框
            var hourBorder = new BorderEntry
            {
                HorizontalTextAlignment = TextAlignment.Center,
                WidthRequest = 40,
                HorizontalOptions = LayoutOptions.Start,
                TextColor = ConstantValue.TEXT_GRAY,
                Keyboard = Keyboard.Numeric,
                XAlign = TextAlignment.Center
            };
            // Entry.Text binds two-way by default, so typed digits flow back into Hour. The
            // numeric keyboard is only an input hint and does not itself validate the text.
            hourBorder.SetBinding(Entry.TextProperty, CreateAnswerCardViewModel.HourPropertyName);
            var minuteBorder = new BorderEntry
            {
                HorizontalTextAlignment = TextAlignment.Center,
                WidthRequest = 40,
                HorizontalOptions = LayoutOptions.Start,
                TextColor = ConstantValue.TEXT_GRAY,
                Keyboard = Keyboard.Numeric,
                XAlign = TextAlignment.Center
            };
            // Same two-way binding, for Minute.
            minuteBorder.SetBinding(Entry.TextProperty, CreateAnswerCardViewModel.MinutePropertyName);
            // Children are added in display order, from left to right.
            minuteBlock.Children.Add(hourMinus);
            minuteBlock.Children.Add(hourBorder);
            minuteBlock.Children.Add(hourPlus);
            minuteBlock.Children.Add(hourLabel);
            minuteBlock.Children.Add(minuteMinus);
            minuteBlock.Children.Add(minuteBorder);
            minuteBlock.Children.Add(minutePlus);
            minuteBlock.Children.Add(minuteLabel);
            var block = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Vertical,
                Padding = 0,
                Spacing = 0
            };
            block.Children.Add(minuteBlock);
            // Hint shown under the steppers: a duration of 0 means no limit on completion time.
            block.Children.Add(new Label
            {
                Style = (Style)Application.Current.Resources[ConstantValue.THEME_LABEL_STYLE],
                Text = "(0为不限制完成所用时间)"
            });
            return block;
        }

        /// <summary>
        /// Shows ExamDetails with one CreateAnswerCardListCell per item. Those cells are the only
        /// senders the message subscriptions accept, because MessagingCenter filters messages by
        /// sender type.
        /// </summary>
        ListView BuildListViewBlock()
        {
            var listView = new ListView();
            var template = new DataTemplate(typeof(CreateAnswerCardListCell));
            listView.ItemTemplate = template;
            listView.SetBinding(ListView.ItemsSourceProperty, CreateAnswerCardViewModel.ExamDetailsPropertyName);
            // Fixed row height. Separators are hidden, and the outer grid draws a single line
            // under the whole list instead.
            listView.RowHeight = ConstantValue.LIST_VIEW_CELL_HEIGHT_SMALL;
            listView.SeparatorVisibility = SeparatorVisibility.None;
            return listView;
        }

        /// <summary>
        /// Builds the collapsed state of the bottom area: an "add question type" link on the left
        /// and the running total score on the right.
        /// </summary>
        StackLayout BuildAddQuestionBlock()
        {
            StackLayout block = new StackLayout
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0, 5, 0, 0)
            };
            var plus = new Image
            {
                Source = ImageSource.FromFile("Images/icon_plus2"),
                Aspect = Aspect.AspectFit,
                WidthRequest = ConstantValue.ICON_HEIGHT,
                HeightRequest = ConstantValue.ICON_HEIGHT,
                HorizontalOptions = LayoutOptions.Start,
            };
            var label = new Label
            {
                TextColor = ConstantValue.TEXT_GREEN,
                Text = ConstantValue.LABEL_ANSWERCARD_ADD_QUESTIONTYPE,
                FontSize = ConstantValue.SIZE_MEDIUM,
                HorizontalOptions = LayoutOptions.StartAndExpand,
            };
            var tapGestureRecognizer = new TapGestureRecognizer();
            // One recognizer serves both the icon and the label, so tapping either resets the
            // picker to the first type and swaps to the detail editor. If the picker is already at
            // index 0, no change event fires and the stepper values are left as they were.
            tapGestureRecognizer.Tapped += (sender, e) =>
            {
                _picker.SelectedIndex = 0;
                _viewModel.AddingQuestionDetail = true;
                _viewModel.AddingQuestion = false;
            };
            plus.GestureRecognizers.Add(tapGestureRecognizer);
            label.GestureRecognizers.Add(tapGestureRecognizer);
            var totalScoreTitle = new Label
            {
                Style = (Style)Application.Current.Resources[ConstantValue.THEME_LABEL_STYLE],
                HorizontalOptions = LayoutOptions.End,
                Text = ConstantValue.LABEL_ANSWERCARD_TOTAL_SCORE
            };
            var totalScore = new Label
            {
                TextColor = ConstantValue.THEME_COLOR,
                FontSize = ConstantValue.SIZE_EXTRA_MEDIUM,
                HorizontalOptions = LayoutOptions.End
            };
            // Read-only display of TotalScore; after construction this page never writes that
            // property.
            totalScore.SetBinding(Label.TextProperty, CreateAnswerCardViewModel.TotalScorePropertyName);
            block.Children.Add(plus);
            block.Children.Add(label);
            block.Children.Add(totalScoreTitle);
            block.Children.Add(totalScore);
            return block;
        }

        /// <summary>
        /// Maps a type name back to its picker position. The order must match the Items.Add order
        /// in BuildQuestionTypePicker. Any other string, including an empty one, returns -1.
        /// Example: the string of EnumQuestionType.判断 gives 2.
        /// </summary>
        int FetchPickerIndex(string type)
        {
            if(type == EnumQuestionType.单选.ToString())
            {
                return 0;
            }
            else if(type == EnumQuestionType.多选.ToString())
            {
                return 1;
            }
            else if(type == EnumQuestionType.判断.ToString())
            {
                return 2;
            }
            else if(type == EnumQuestionType.填空.ToString())
            {
                return 3;
            }
            else if(type == EnumQuestionType.问答.ToString())
            {
                return 4;
            }
            // -1 leaves the picker with no selection; on non-iOS platforms the change handler then
            // stores an empty question type.
            return -1;
        }

        /// <summary>
        /// Creates the shared _picker with the five question types and places it next to a
        /// down-arrow image. It is called once, from BuildAddQuestionDetailBlock.
        /// </summary>
        StackLayout BuildQuestionTypePicker()
        {
            var arrowImage = new Image
            {
                Source = ImageSource.FromFile("Images/arrow_down"),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center
            };

            _picker = new NoBorderPicker
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.End,
            };
            _picker.Items.Add(EnumQuestionType.单选.ToString());
            _picker.Items.Add(EnumQuestionType.多选.ToString());
            _picker.Items.Add(EnumQuestionType.判断.ToString());
            _picker.Items.Add(EnumQuestionType.填空.ToString());
            _picker.Items.Add(EnumQuestionType.问答.ToString());
            // On iOS the view model is updated when the picker loses focus; on other platforms it
            // is updated on every index change. Both paths share one handler.
            if (Device.OS == TargetPlatform.iOS)
            {
                _picker.Unfocused += picker_SelectedIndexChanged;
            }
            else
            {
                _picker.SelectedIndexChanged += picker_SelectedIndexChanged;
            }
            var block = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children = { _picker, arrowImage }
            };
            // This is set after the handler is attached. On non-iOS platforms it therefore already
            // sets SelectedQuestionType to the first type and zeroes count and score while the
            // page is being built.
            _picker.SelectedIndex = 0;
            return block;
        }

        /// <summary>
        /// Copies the chosen type name into the view model and clears count and score, so numbers
        /// from the previous type are not carried over to the new one.
        /// </summary>
        void picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Works for both events because each one passes the picker as the sender.
            var picker = sender as NoBorderPicker;
            // -1 means nothing is selected and maps to an empty type. The check also avoids
            // indexing Items with -1.
            _viewModel.SelectedQuestionType = picker.SelectedIndex == -1 ? string.Empty : picker.Items[picker.SelectedIndex];
            _viewModel.QuestionCount = 0;
            _viewModel.QuestionValue = 0;
        }

        /// <summary>
        /// Builds the expanded editor as a grid of 6 columns and 3 rows. Columns are 20 px, 2*, 2*,
        /// 20 px, 3*, 20 px; after the 60 fixed units, the rest is split 2:2:3, so 350 units left
        /// over gives 100, 100 and 150. Row 0 holds the icon, type picker, count title and count
        /// stepper. Row 1 holds the score title and stepper in the same columns, and row 2 holds
        /// the add button under the entry column.
        /// </summary>
        Grid BuildAddQuestionDetailBlock()
        {
            Grid block = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 5, 0, 0)
            };
            block.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(20, GridUnitType.Absolute)
            });
            block.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(2, GridUnitType.Star)
            });
            block.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(2, GridUnitType.Star)
            });
            block.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(20, GridUnitType.Absolute)
            });
            block.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(3, GridUnitType.Star)
            });
            block.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(20, GridUnitType.Absolute)
            });
            // Three rows, each 35 units high.
            block.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(35, GridUnitType.Absolute)
            });
            block.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(35, GridUnitType.Absolute)
            });
            block.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(35, GridUnitType.Absolute)
            });
            //row1
            var plus = new Image
            {
                Source = ImageSource.FromFile("Images/icon_plus2"),
                Aspect = Aspect.AspectFit,
                WidthRequest = ConstantValue.ICON_HEIGHT,
                HeightRequest = ConstantValue.ICON_HEIGHT,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
            };
            // This call creates _picker; the message handlers and the add-link tap both depend on
            // it.
            var questionTypePicker = BuildQuestionTypePicker();
            var questionCountTitle = new Label
            {
                Style = (Style)Application.Current.Resources[ConstantValue.THEME_LABEL_STYLE],
                Text = ConstantValue.LABEL_QUESTION_COUNT
            };
            var minusQuestion = new Image
            {
                Source = ImageSource.FromFile("Images/icon_minius"),
                Aspect = Aspect.AspectFit,
                WidthRequest = ConstantValue.ICON_HEIGHT,
                HeightRequest = ConstantValue.ICON_HEIGHT,
            };
            var minusGT = new TapGestureRecognizer();
            minusGT.Tapped += (sender, e) =>
            {
                _viewModel.MiniusQuestionCount();
            };
            minusQuestion.GestureRecognizers.Add(minusGT);
            var questionBorder = new BorderEntry
            {
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Keyboard = Keyboard.Numeric,
                TextColor = ConstantValue.TEXT_GRAY,
                XAlign = TextAlignment.Center
            };
            // Two-way binding to QuestionCount. The minus and plus images beside it call the view
            // model rather than editing the text directly.
            questionBorder.SetBinding(Entry.TextProperty, CreateAnswerCardViewModel.QuestionCountPropertyName);
            var plusQuestion = new Image
            {
                Source = ImageSource.FromFile("Images/icon_plus"),
                Aspect = Aspect.AspectFit,
                WidthRequest = ConstantValue.ICON_HEIGHT,
                HeightRequest = ConstantValue.ICON_HEIGHT,
            };
            var plusQuestionGT = new TapGestureRecognizer();
            plusQuestionGT.Tapped += (sender, e) =>
            {
                _viewModel.PlusQuestionCount();
            };
            plusQuestion.GestureRecognizers.Add(plusQuestionGT);
            //row2
            var questionValueTitle = new Label
            {
                Style = (Style)Application.Current.Resources[ConstantValue.THEME_LABEL_STYLE],
                Text = ConstantValue.LABEL_QUESTION_VALUE
            };
            var minusValue = new Image
            {
                Source = ImageSource.FromFile("Images/icon_minius"),
                Aspect = Aspect.AspectFit,
                WidthRequest = ConstantValue.ICON_HEIGHT,
                HeightRequest = ConstantValue.ICON_HEIGHT,
            };
            var minusValueGT = new TapGestureRecognizer();
            minusValueGT.Tapped += (sender, e) =>
            {
                _viewModel.MiniusQuestionValue();
            };
            minusValue.GestureRecognizers.Add(minusValueGT);
            var valueBorder = new BorderEntry
            {
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Keyboard = Keyboard.Numeric,
                TextColor = ConstantValue.TEXT_GRAY,
                XAlign = TextAlignment.Center
            };
            // Two-way binding to the score per question.
            valueBorder.SetBinding(Entry.TextProperty, CreateAnswerCardViewModel.QuestionValuePropertyName);
            var plusValue = new Image
            {
                Source = ImageSource.FromFile("Images/icon_plus"),
                Aspect = Aspect.AspectFit,
                WidthRequest = ConstantValue.ICON_HEIGHT,
                HeightRequest = ConstantValue.ICON_HEIGHT,
            };
            var plusValueGT = new TapGestureRecognizer();
            plusValueGT.Tapped += (sender, e) =>
            {
                _viewModel.PlusQuestionValue();
            };
            plusValue.GestureRecognizers.Add(plusValueGT);
            //row3
            var addQuestionBtn = new Button
            {
                BackgroundColor = ConstantValue.THEME_COLOR,
                Text = ConstantValue.LABEL_QUESTION_ADD,
                FontSize = ConstantValue.SIZE_MEDIUM,
                HeightRequest = 20,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = ConstantValue.TEXT_WHITE
            };
            // AddQuestion returns a task, and the lambda awaits it rather than blocking on it.
            addQuestionBtn.Clicked += async (sender, e) =>
            {
                await _viewModel.AddQuestion();
            };
            // Grid.Children.Add takes (view, column, row), with the column first, so the picker at
            // (1, 0) sits in column 1 of row 0.
            block.Children.Add(plus, 0, 0);
            block.Children.Add(questionTypePicker, 1, 0);
            block.Children.Add(questionCountTitle, 2, 0);
            block.Children.Add(minusQuestion, 3, 0);
            block.Children.Add(questionBorder, 4, 0);
            block.Children.Add(plusQuestion, 5, 0);
            block.Children.Add(questionValueTitle, 2, 1);
            block.Children.Add(minusValue, 3, 1);
            block.Children.Add(valueBorder, 4, 1);
            block.Children.Add(plusValue, 5, 1);
            block.Children.Add(addQuestionBtn, 4, 2);
            return block;
        }

        /// <summary>
        /// Builds the page body as a two-column grid. Labels go in column 0 (1.5 of 10 parts, i.e.
        /// 15%) and inputs in column 1 (85%), across eight rows. The grid is placed in _page_layout
        /// below the navigation bar and wrapped in a vertical ScrollView.
        /// </summary>
        void InitializeComponents()
        {
            Grid grid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = ConstantValue.PADDING_VALUE
            };
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1.5, GridUnitType.Star)
            });
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(8.5, GridUnitType.Star)
            });
            // Row heights in order: name .6*, description .6*, duration 1*, question-type title
            // .6*, list 3*, divider 1 unit, add area 2*, save button .6*.
            grid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(.6, GridUnitType.Star)
            });
            grid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(.6, GridUnitType.Star)
            });
            grid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Star)
            });
            grid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(.6, GridUnitType.Star)
            });
            grid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(3, GridUnitType.Star)
            });
            grid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Absolute)
            });
            grid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(2, GridUnitType.Star)
            });
            grid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(.6, GridUnitType.Star)
            });
            //row1 表名输入框
            grid.Children.Add(new Label
            {
                Style = (Style)Application.Current.Resources[ConstantValue.THEME_LABEL_STYLE],
                Text = ConstantValue.LABEL_ANSWERCARD_NAME
            }, 0, 0);
            var nameBorder = new BorderEntry
            {
                HasBorder = true,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Keyboard = Keyboard.Text,
                HeightRequest = ConstantValue.ENTRY_HEIGHT,
                TextColor = ConstantValue.TEXT_GRAY,
            };
            nameBorder.SetBinding(Entry.TextProperty, CreateAnswerCardViewModel.ExamNamePropertyName);
            grid.Children.Add(nameBorder, 1, 0);
            //row2 分类描述输入泛
            grid.Children.Add(new Label
            {
                Style = (Style)Application.Current.Resources[ConstantValue.THEME_LABEL_STYLE],
                Text = ConstantValue.LABEL_ANSWERCARD_DESCRIPTION
            }, 0, 1);
            var descriptionBorder = new BorderEntry
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Keyboard = Keyboard.Text,
                HeightRequest = ConstantValue.ENTRY_HEIGHT,
                TextColor = ConstantValue.TEXT_GRAY,
            };
            descriptionBorder.SetBinding(Entry.TextProperty, CreateAnswerCardViewModel.DescriptionPropertyName);
            grid.Children.Add(descriptionBorder, 1, 1);
            //row3 耗时
            grid.Children.Add(new Label
            {
                Style = (Style)Application.Current.Resources[ConstantValue.THEME_LABEL_STYLE],
                Text = ConstantValue.LABEL_ANSWERCARD_MINUTES,
            }, 0, 2);
            grid.Children.Add(BuildMinuteBlock(), 1, 2);
            //row4 题型标题栏
            grid.Children.Add(new Label
            {
                Style = (Style)Application.Current.Resources[ConstantValue.THEME_LABEL_STYLE],
                Text = ConstantValue.LABEL_ANSWERCARD_QUESTIONTYPE
            }, 0, 3);
            //row5 题型列表
            var listView = BuildListViewBlock();
            grid.Children.Add(listView, 0, 4);
            // The list, divider, add area and save button each span both columns.
            Grid.SetColumnSpan(listView, 2);
            //row6 题型列表下线条
            var lineView = Utility.DrawLine(ConstantValue.GRAY_LINE, Utility.ScreenWidth, 1);
            grid.Children.Add(lineView, 0, 5);
            Grid.SetColumnSpan(lineView, 2);
            //row7 新增题型
            var addQuestionBlock = BuildAddQuestionBlock();
            var addQuestionDetailBlock = BuildAddQuestionDetailBlock();
            // Both blocks share row 6 and overlap; their visibility, bound to AddingQuestion and
            // AddingQuestionDetail, decides which one shows. Every place in this page that sets
            // these two flags sets them to opposite values.
            addQuestionBlock.SetBinding(IsVisibleProperty, CreateAnswerCardViewModel.AddingQuestionPropertyName);
            addQuestionDetailBlock.SetBinding(IsVisibleProperty, CreateAnswerCardViewModel.AddingQuestionDetailPropertyName);
            grid.Children.Add(addQuestionBlock, 0, 6);
            grid.Children.Add(addQuestionDetailBlock, 0, 6);
            Grid.SetColumnSpan(addQuestionBlock, 2);
            Grid.SetColumnSpan(addQuestionDetailBlock, 2);
            //row8 保存按钮
            var submitBtn = new Button
            {
                Style = (Style)Application.Current.Resources[ConstantValue.THEME_BUTTON_STYLE],
                WidthRequest = ConstantValue.ENTRY_WIDTH,
                HeightRequest = ConstantValue.ENTRY_HEIGHT,
                Text = ConstantValue.LABEL_SAVE
            };
            // Bound by a literal name, unlike the other bindings that use the view model's name
            // constants, so renaming SubmitCommand would break this binding without a compile
            // error.
            submitBtn.SetBinding(Button.CommandProperty, "SubmitCommand");
            grid.Children.Add(submitBtn, 0, 7);
            Grid.SetColumnSpan(submitBtn, 2);

            // The grid is placed at y = NAV_BAR_HEIGHT with a height of the screen height minus
            // the bar; for a 640-unit screen and a 50-unit bar, it gets 590 units.
            _page_layout.Children.Add(grid, Constraint.Constant(0), Constraint.Constant(ConstantValue.NAV_BAR_HEIGHT),
                               Constraint.Constant(Utility.ScreenWidth), Constraint.Constant(Utility.ScreenHeight - ConstantValue.NAV_BAR_HEIGHT));
            // The layout sits in a ScrollView so the form can scroll when it is taller than the
            // screen.
            Content = new ScrollView {Content = _page_layout, Orientation = ScrollOrientation.Vertical };
        }

        /// <summary>
        /// Removes both message subscriptions before the base back handling runs. The generic
        /// arguments must match those used in RegisterMessage exactly, or Unsubscribe removes
        /// nothing and the handlers keep acting on this page's picker and view model.
        /// </summary>
        protected override void BackTap_Tapped(object sender, EventArgs e)
        {
            MessagingCenter.Unsubscribe<CreateAnswerCardListCell, string>(this, ConstantValue.MSG_QUESTION_TYPE_DELETE);
            MessagingCenter.Unsubscribe<CreateAnswerCardListCell, string[]>(this, ConstantValue.MSG_QUESTION_TYPE_EDIT);
            base.BackTap_Tapped(sender, e);
        }
    }
}
