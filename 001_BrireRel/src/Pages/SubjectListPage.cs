/*
 * Builds a scrolling page of coloured subject tiles. The constructor takes a view model from the
 * Autofac container. InitializeComponents then loads the subjects in the background and, back on
 * the main thread, passes each one with its 1-based list position to PositionBlock. PositionBlock
 * lays subjects out in groups of six, each group one screen of content tall: a tall tile on the
 * left, two short tiles stacked on the right, a full-width tile, then two half-width tiles. The
 * first tile of a group is kept in _first_frame, and the other five take their place and size from
 * it, so it must be added before them. Each tile gets a tap handler that briefly dims it and opens
 * a detail page, and a flag on the view model stops taps from overlapping.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using ImageCircle.Forms.Plugin.Abstractions;
using BrireRel.Helpers;
using BrireRel.Model;
using BrireRel.ViewModels;
using XLabs.Forms.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrireRel.Pages
{
    public class SubjectListPage : BaseContentPage
    {
        /// <summary>
        /// Supplies the Subjects list and the Tapped flag that every tile's tap handler reads and
        /// sets.
        /// </summary>
        readonly SubjectListViewModel _viewModel;

        /// <summary>
        /// The tall first tile of the group being laid out. A new tile replaces it at each position
        /// 1, so tiles 2 to 6 bind to their own group's first tile.
        /// </summary>
        Frame _first_frame;
        /// <summary>
        /// The canvas inside the ScrollView. Every tile and indicator dot is added to it with
        /// explicit constraints, so nothing here is placed by stacking.
        /// </summary>
        RelativeLayout _layout;

        /// <summary>
        /// Width and height requested for a subject's icon. The 30 and 60 offsets that centre a
        /// tile's content assume an icon of this size.
        /// </summary>
        const int SUBJECT_ICON_HEIGHT = 30;

        public SubjectListPage ()
        {
            // The view model is resolved once here and kept in a readonly field for the life of
            // the page.
            using (AppContainer.Container.BeginLifetimeScope ()) {
                _viewModel = AppContainer.Container.Resolve<SubjectListViewModel> ();
            }
            // The binding context is set before any view is built, so child controls created later
            // inherit the view model.
            this.BindingContext = _viewModel;
            InitializeNavbar(Settings.UserClassSettings);
            InitializePopup ();

            // Runs last. It adds the scrolling content to _page_layout and makes _popupLayout the
            // page's Content, both members of the base page.
            this.InitializeComponents ();
        }

        /// <summary>
        /// Creates the tile canvas, starts the subject load, and adds the canvas to the page right
        /// away, without waiting for the load. Until the load finishes, the page shows an empty
        /// white area below the navigation bar.
        /// </summary>
        void InitializeComponents ()
        {
            _layout = new RelativeLayout ();
            _layout.HorizontalOptions = LayoutOptions.FillAndExpand;
            _layout.VerticalOptions = LayoutOptions.FillAndExpand;
            _layout.BackgroundColor = ConstantValue.TEXT_WHITE;

            // Loading runs off the UI thread. Tiles are created inside BeginInvokeOnMainThread
            // because views may only be changed on the main thread.
            Task.Factory.StartNew (async () => {
                await _viewModel.LoadSubjects ();
                Device.BeginInvokeOnMainThread (delegate {
                    // Numbering starts at 1 and follows list order. PositionBlock relies on this,
                    // because each group's position 1 must come before its positions 2 to 6.
                    int blockNumber = 1;
                    foreach (Subject t in _viewModel.Subjects) {
                        this.PositionBlock (t, blockNumber);
                        blockNumber++;
                    }
                });
            });
            // The ScrollView starts just below the navigation bar and fills the rest of the
            // parent. For a parent 640 tall with a 40-unit bar, it is 600 tall.
            _page_layout.Children.Add (new ScrollView { 
                Content = this._layout
            }, Constraint.Constant (0), Constraint.Constant (ConstantValue.NAV_BAR_HEIGHT), Constraint.RelativeToParent ((parent) => {
                return parent.Width;
            }), Constraint.RelativeToParent ((parent) => {
                return parent.Height - ConstantValue.NAV_BAR_HEIGHT;
            }));

            this.Content = _popupLayout;
        }

        /// <summary>
        /// Turns a running block number into a group index, totalRow, and a position within the
        /// group (1 to 6). It then builds one tile for that position and adds it to _layout with
        /// constraints, along with a dot when subject.Indicator is set. One tap recognizer is
        /// attached to the new tile.
        /// </summary>
        void PositionBlock (Subject subject, int blockNumber)
        {
            int totalRow = 0;
            // Worked numbers used below, with padding p = 10: screen height 640 and nav bar 40
            // give contentHeight 600, and subjectHeight = (600 - 5*10) * 0.25 = 137.5.
            int contentHeight = Utility.ScreenHeight - ConstantValue.NAV_BAR_HEIGHT;
            double subjectHeight = (contentHeight - 5 * ConstantValue.PADDING_VALUE_SMALL) * 0.25;

            // Maps 1-based numbers to a zero-based group and a position 1 to 6. 7 gives group 1,
            // position 1. 6 gives 6/6 = 1, then the remainder of 0 turns it into group 0, position
            // 6. 12 likewise gives group 1, position 6.
            totalRow = blockNumber / 6;
            if (blockNumber % 6 == 0) {
                blockNumber = 6;
                totalRow -= 1;
            } else {
                blockNumber = blockNumber % 6;
            }

            Frame frame = null;
            // The label and the inner RelativeLayout are built once per call and placed into
            // whichever tile the switch creates.
            ExtendedLabel label = new ExtendedLabel () {
                Text = subject.Text,
                Style = (Style)Application.Current.Resources [ConstantValue.SUBJECT_LABEL_STYLE],
                VerticalOptions = LayoutOptions.EndAndExpand,
                VerticalTextAlignment = TextAlignment.Start
            };
            RelativeLayout layout_absolute = new RelativeLayout {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Image icon_dot = new Image () {
                Source = "Images/icon_dot",
                Aspect = Aspect.AspectFit
            };

            // Each tile gets its own recognizer, so the closure captures that tile's subject.
            TapGestureRecognizer tap_gesture_recognizer = new TapGestureRecognizer ();
            // The handler captures blockNumber after the remap above, and captures frame by
            // reference. Frame is still null here, but the switch assigns it before any tap can
            // occur. For position 1, frame stays null and the handler dims the tapped tile, the
            // sender (_first_frame holds the last group's first tile by then).
            tap_gesture_recognizer.Tapped += async (sender, e) => {
                // Tapped is shared through the view model. While one tile is dimming and its page
                // is being pushed, taps on any tile are ignored, and the flag clears only after
                // PushAsync completes.
                if (!_viewModel.Tapped) {
                    _viewModel.Tapped = true;
                    if (blockNumber == 1) {
                        ((Frame)sender).Opacity = 0.6;
                    } else {
                        frame.Opacity = 0.6;
                    }
                    await Task.Delay (ConstantValue.TASK_DELAY_MILLISECOND);
                    if (blockNumber == 1) {
                        ((Frame)sender).Opacity = 1;
                    } else {
                        frame.Opacity = 1;
                    }
                    // The detail page receives the subject's Value and Text captured by this
                    // closure.
                    await Navigation.PushAsync (new SubjectDetailPage (subject.Value, subject.Text));
                    _viewModel.Tapped = false;
                }
            };

            // Each case fixes one slot of the six-tile group. Tiles 2 to 6 are placed relative to
            // _first_frame, so they move and resize with it.
            switch (blockNumber) {
            case 1:
                // layout relative layout
                layout_absolute.Children.Add (new StackLayout {
                    Orientation = StackOrientation.Vertical,
                    Children = {
                        new Image {
                            Source = subject.ImagePath,
                            Aspect = Aspect.AspectFit,
                            VerticalOptions = LayoutOptions.Center,
                            HeightRequest = SUBJECT_ICON_HEIGHT,
                            WidthRequest = SUBJECT_ICON_HEIGHT
                        },
                        label
                    }
                }, Constraint.RelativeToParent ((parent) => {
                    // Places the vertical icon-and-label stack near the centre. In a 165 by 285
                    // tile, its top-left is at (67.5, 112.5).
                    return (parent.Width - 30) * 0.5;
                }), Constraint.RelativeToParent ((parent) => {
                    return (parent.Height - 60) * 0.5;
                }));

                // Storing the tile in the field lets positions 2 to 6 of the same group refer to
                // it.
                this._first_frame = new Frame {
                    BackgroundColor = ConstantValue.BLOCK_BLUE,
                    Style = (Style)Application.Current.Resources [ConstantValue.SUBJECT_FRAME_STYLE],
                    Content = layout_absolute
                };
                // Position 1 leaves frame null, so its recognizer is attached here instead of at
                // the end of the method.
                this._first_frame.GestureRecognizers.Add (tap_gesture_recognizer);
                // The top edge for row 0 is p. For a later row it is contentHeight * totalRow: each
                // group fills one screen of content.
                _layout.Children.Add (
                _first_frame,
                    Constraint.Constant (ConstantValue.PADDING_VALUE_SMALL), 
                    Constraint.Constant (totalRow == 0 ? ConstantValue.PADDING_VALUE_SMALL 
                        : contentHeight * totalRow), 
                    Constraint.RelativeToParent ((parent) => {
                        // Two equal columns with three paddings. Width 360 gives (360 - 30) * 0.5
                        // = 165. The height is 2 * 137.5 + 10 = 285, which spans two short tiles
                        // and the gap between them.
                        return (parent.Width - 3 * ConstantValue.PADDING_VALUE_SMALL) * 0.5;
                    }), 
                    Constraint.Constant (subjectHeight * 2 + ConstantValue.PADDING_VALUE_SMALL));
                
                if (subject.Indicator) {
                    // The dot sits one padding inside the tile's top-left corner: (20, 20) in
                    // group 0, or (20, 600 * totalRow + 10) in later groups.
                    this._layout.Children.Add (icon_dot, Constraint.Constant (ConstantValue.PADDING_VALUE_SMALL 
                        + ConstantValue.PADDING_VALUE_SMALL),
                        Constraint.Constant (totalRow == 0 ? ConstantValue.PADDING_VALUE_SMALL + ConstantValue.PADDING_VALUE_SMALL 
                            : contentHeight * totalRow + ConstantValue.PADDING_VALUE_SMALL));
                }
                break;
            case 2:
                layout_absolute.Children.Add (new StackLayout {
                    Orientation = StackOrientation.Horizontal,
                    Children = {
                        new Image {
                            Source = subject.ImagePath,
                            Aspect = Aspect.AspectFit,
                            VerticalOptions = LayoutOptions.Center,
                            HeightRequest = SUBJECT_ICON_HEIGHT,
                            WidthRequest = SUBJECT_ICON_HEIGHT
                        },
                        label
                    }
                }, Constraint.RelativeToParent ((parent) => {
                    // The horizontal tiles centre their icon-and-label row the other way round
                    // from position 1, assuming it is about 60 wide and 30 tall.
                    return (parent.Width - 60) * 0.5;
                }), Constraint.RelativeToParent ((parent) => {
                    return (parent.Height - 30) * 0.5;
                }));

                frame = new Frame {
                    BackgroundColor = ConstantValue.BLOCK_YELLOW,
                    Style = (Style)Application.Current.Resources [ConstantValue.SUBJECT_FRAME_STYLE],
                    Content = layout_absolute
                };
                _layout.Children.Add (
                frame,
                    Constraint.RelativeToParent ((parent) => {
                    // Right column start: 360 * 0.5 + 5 = 185. With width 165, the tile ends at
                    // 350, leaving one padding at the right edge.
                    return parent.Width * 0.5 + ConstantValue.PADDING_VALUE_SMALL * 0.5;
                }),
                    Constraint.RelativeToView (_first_frame, (parent, view) => {
                    return view.Y;
                }), Constraint.RelativeToView (_first_frame, (parent, view) => {
                    return view.Width;
                }), 
                    Constraint.Constant (subjectHeight));
                if (subject.Indicator) {
                    // The dot sits one padding inside the top-left corner of this right-hand tile.
                    this._layout.Children.Add (icon_dot, Constraint.RelativeToParent ((parent) => {
                        return parent.Width * 0.5 + ConstantValue.PADDING_VALUE_SMALL * 0.5 + ConstantValue.PADDING_VALUE_SMALL;
                    }),
                        Constraint.RelativeToView (_first_frame, (parent, view) => {
                        return view.Y + ConstantValue.PADDING_VALUE_SMALL;
                    }));
                }
                break;
            case 3:
                layout_absolute.Children.Add (new StackLayout {
                    Orientation = StackOrientation.Horizontal,
                    Children = {
                        new Image {
                            Source = subject.ImagePath,
                            Aspect = Aspect.AspectFit,
                            VerticalOptions = LayoutOptions.Center,
                            HeightRequest = SUBJECT_ICON_HEIGHT,
                            WidthRequest = SUBJECT_ICON_HEIGHT
                        },
                        label
                    }
                }, Constraint.RelativeToParent ((parent) => {
                    return (parent.Width - 60) * 0.5;
                }), Constraint.RelativeToParent ((parent) => {
                    return (parent.Height - 30) * 0.5;
                }));

                frame = new Frame {
                    BackgroundColor = ConstantValue.BLOCK_PINK,
                    Style = (Style)Application.Current.Resources [ConstantValue.SUBJECT_FRAME_STYLE],
                    Content = layout_absolute
                };
                _layout.Children.Add (
                frame,
                    Constraint.RelativeToParent ((parent) => {
                    return parent.Width * 0.5 + ConstantValue.PADDING_VALUE_SMALL * 0.5;
                }),
                    Constraint.RelativeToView (_first_frame, (parent, view) => {
                    // Half of 285 plus half a padding is 147.5, which is 137.5 + 10. This tile
                    // therefore starts one padding below the position-2 tile.
                    return view.Y + view.Height * 0.5 + ConstantValue.PADDING_VALUE_SMALL * 0.5;
                }), Constraint.RelativeToView (_first_frame, (parent, view) => {
                    return view.Width;
                }), 
                    Constraint.Constant (subjectHeight));
                if (subject.Indicator) {
                    this._layout.Children.Add (icon_dot, Constraint.RelativeToParent ((parent) => {
                        return parent.Width * 0.5 + ConstantValue.PADDING_VALUE_SMALL * 0.5 + ConstantValue.PADDING_VALUE_SMALL;
                    }),
                        Constraint.RelativeToView (_first_frame, (parent, view) => {
                        return view.Y + view.Height * 0.5 + ConstantValue.PADDING_VALUE_SMALL * 0.5 + ConstantValue.PADDING_VALUE_SMALL;
                    }));
                }
                break;
            case 4:
                layout_absolute.Children.Add (new StackLayout {
                    Orientation = StackOrientation.Horizontal,
                    Children = {
                        new Image {
                            Source = subject.ImagePath,
                            Aspect = Aspect.AspectFit,
                            VerticalOptions = LayoutOptions.Center,
                            HeightRequest = SUBJECT_ICON_HEIGHT,
                            WidthRequest = SUBJECT_ICON_HEIGHT
                        },
                        label
                    }
                }, Constraint.RelativeToParent ((parent) => {
                    return (parent.Width - 60) * 0.5;
                }), Constraint.RelativeToParent ((parent) => {
                    return (parent.Height - 30) * 0.5;
                }));
                // The full-width tile uses its own centred horizontal StackLayout for the icon and
                // label, and its Image sets no size request.
                var frame2 = new Frame {
                    BackgroundColor = ConstantValue.BLOCK_GREEN,
                    Style = (Style)Application.Current.Resources [ConstantValue.SUBJECT_FRAME_STYLE],
                    Content = new StackLayout {
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        Orientation = StackOrientation.Horizontal,
                        Children = {
                            new Image {
                                Source = subject.ImagePath,
                                Aspect = Aspect.AspectFit
                            },
                            label
                        }
                    }
                };

                // The tap handler dims the tile through frame, so frame must point at frame2
                // before any tap.
                frame = frame2;
                _layout.Children.Add (
                frame2,
                    Constraint.RelativeToView (_first_frame, (parent, view) => {
                    return view.X;
                }),
                    Constraint.RelativeToView (_first_frame, (parent, view) => {
                    // Starts one padding below the tall tile: for a group at y = 10, that is 10 +
                    // 285 + 10 = 305.
                    return view.Y + view.Height + ConstantValue.PADDING_VALUE_SMALL;
                }), 
                    Constraint.RelativeToView (_first_frame, (parent, view) => {
                    // Spans both columns and the gap between them: 2 * 165 + 10 = 340, reaching
                    // from 10 to 350.
                    return view.Width * 2 + ConstantValue.PADDING_VALUE_SMALL;
                }), 
                    Constraint.Constant (subjectHeight));
                if (subject.Indicator) {
                    this._layout.Children.Add (icon_dot,
                        Constraint.RelativeToView (_first_frame, (parent, view) => {
                        return view.X + ConstantValue.PADDING_VALUE_SMALL;
                    }),
                        Constraint.RelativeToView (_first_frame, (parent, view) => {
                        return view.Y + view.Height + ConstantValue.PADDING_VALUE_SMALL + ConstantValue.PADDING_VALUE_SMALL;
                    }));
                }
                break;
            case 5:
                layout_absolute.Children.Add (new StackLayout {
                    Orientation = StackOrientation.Horizontal,
                    Children = {
                        new Image {
                            Source = subject.ImagePath,
                            Aspect = Aspect.AspectFit,
                            VerticalOptions = LayoutOptions.Center,
                            HeightRequest = SUBJECT_ICON_HEIGHT,
                            WidthRequest = SUBJECT_ICON_HEIGHT
                        },
                        label
                    }
                }, Constraint.RelativeToParent ((parent) => {
                    return (parent.Width - 60) * 0.5;
                }), Constraint.RelativeToParent ((parent) => {
                    return (parent.Height - 30) * 0.5;
                }));

                frame = new Frame {
                    BackgroundColor = ConstantValue.BLOCK_PINK,
                    Style = (Style)Application.Current.Resources [ConstantValue.SUBJECT_FRAME_STYLE],
                    Content = layout_absolute
                };
                _layout.Children.Add (
                frame,
                    Constraint.RelativeToView (_first_frame, (parent, view) => {
                    return view.X;
                }),
                    Constraint.RelativeToView (_first_frame, (parent, view) => {
                    // (285 + 10) * 1.5 = 442.5, which is 2 * 137.5 + 10 below the tall tile's
                    // bottom padding. This row starts one padding below the full-width tile, at 10
                    // + 442.5 = 452.5.
                    return view.Y + (view.Height + ConstantValue.PADDING_VALUE_SMALL) * 1.5;
                }), 
                    Constraint.RelativeToView (_first_frame, (parent, view) => {
                    return view.Width;
                }), 
                    Constraint.Constant (subjectHeight));
                // Same dot offset as the other tiles: one padding right and down from this tile's
                // corner.
                if (subject.Indicator) {
                    this._layout.Children.Add (icon_dot,
                        Constraint.RelativeToView (_first_frame, (parent, view) => {
                        return view.X + ConstantValue.PADDING_VALUE_SMALL;
                    }),
                        Constraint.RelativeToView (_first_frame, (parent, view) => {
                        return view.Y + (view.Height + ConstantValue.PADDING_VALUE_SMALL) * 1.5 + ConstantValue.PADDING_VALUE_SMALL;
                    }));
                }
                break;
            case 6:
                layout_absolute.Children.Add (new StackLayout {
                    Orientation = StackOrientation.Horizontal,
                    Children = {
                        new Image {
                            Source = subject.ImagePath,
                            Aspect = Aspect.AspectFit,
                            VerticalOptions = LayoutOptions.Center,
                            HeightRequest = SUBJECT_ICON_HEIGHT,
                            WidthRequest = SUBJECT_ICON_HEIGHT
                        },
                        label
                    }
                }, Constraint.RelativeToParent ((parent) => {
                    return (parent.Width - 60) * 0.5;
                }), Constraint.RelativeToParent ((parent) => {
                    return (parent.Height - 30) * 0.5;
                }));

                frame = new Frame {
                    BackgroundColor = ConstantValue.BLOCK_YELLOW,
                    Style = (Style)Application.Current.Resources [ConstantValue.SUBJECT_FRAME_STYLE],
                    Content = layout_absolute
                };
                _layout.Children.Add (
                frame,
                    Constraint.RelativeToView (_first_frame, (parent, view) => {
                    // Right column again: 10 + 165 + 10 = 185, the same x as positions 2 and 3.
                    return view.X + view.Width + ConstantValue.PADDING_VALUE_SMALL;
                }),
                    Constraint.RelativeToView (_first_frame, (parent, view) => {
                    // Shares position 5's row. The group ends at 452.5 + 137.5 = 590, one padding
                    // short of the next group's top at 600.
                    return view.Y + (view.Height + ConstantValue.PADDING_VALUE_SMALL) * 1.5;
                }), 
                    Constraint.RelativeToView (_first_frame, (parent, view) => {
                    return view.Width;
                }), 
                    Constraint.Constant (subjectHeight));
                if (subject.Indicator) {
                    this._layout.Children.Add (icon_dot,
                        Constraint.RelativeToView (_first_frame, (parent, view) => {
                        return view.X + view.Width + ConstantValue.PADDING_VALUE_SMALL + ConstantValue.PADDING_VALUE_SMALL;
                    }),
                        Constraint.RelativeToView (_first_frame, (parent, view) => {
                        return view.Y + (view.Height + ConstantValue.PADDING_VALUE_SMALL) * 1.5 + ConstantValue.PADDING_VALUE_SMALL;
                    }));
                }
                break;
            default:
                break;
            }
            if (frame != null) {
                frame.GestureRecognizers.Add (tap_gesture_recognizer);
            }
        }

        /// <summary>
        /// Adds nothing to the base behaviour. Subjects load once, from the constructor, not each
        /// time the page appears.
        /// </summary>
        protected override void OnAppearing ()
        {
            base.OnAppearing ();
        }
    }
}
