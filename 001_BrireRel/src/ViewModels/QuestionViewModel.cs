/*
 * Backs the exam answering screens. It loads one exam's questions by ExamId and sorts them into
 * per-type groups for a paged answer card. It keeps answers, timing, scores and statistics as
 * change-notifying properties for binding. A question is saved only when its Answer differs from
 * AnswerString, the server copy, and each successful save resets that copy. Photo answers are
 * uploaded and kept as server paths without the host, and LoadQuestion puts the host back when
 * fetching them. A minute timer counts down LimitSeconds minus UsedSeconds and at zero calls
 * ExecuteSaveTimeCommand, which saves answers and time, marks the exam submitted and pops the exam
 * pages.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;
using XLabs.Platform.Services.Media;
using Toasts.Forms.Plugin.Abstractions;

using Autofac;

using BrireRel.Dependency;
using BrireRel.Model;
using BrireRel.Helpers;
using BrireRel.Network;
using BrireRel.Pages;
using BrireRel.Repository.Abstract;

namespace BrireRel.ViewModels
{
	public class QuestionViewModel : ViewModelBase
	{
		IExamService _service;
		IImageService _image_service;

		/// <summary>
		/// Names passed to OnPropertyChanged for derived values, so bindings to them refresh when a
		/// source property's setter runs.
		/// </summary>
		public static string IsSubmittedPropertyName = "IsSubmitted";
		public static string IsMarkedPropertyName = "IsMarked";
		public static string TotalCardPageNumberDisplayPropertyName = "TotalCardPageNumberDisplay";
		public static string CurrentCountPropertyName = "CurrentCount";
		public static string CurrentCountDisplayPropertyName = "CurrentCountDisplay";
		public static string QuestionTypePropertyName = "QuestionType";
		public static string TotalScorePropertyName = "TotalScore";
		public static string TotalValuePropertyName = "TotalValue";
		public static string TotalPercentagePropertyName = "TotalPercentage";
		public static string QuestionSourcePropertyName = "QuestionSource";
		public static string DistinctionNumberPerPropertyName = "DistinctionNumberPer";
		public static string PassNumberPerPropertyName = "PassNumberPer";
		public static string FailNumberPerPropertyName = "FailNumberPer";
		public static string SaveTimeCommandPropertyName = "SaveTimeCommand";

		/// <summary>
		/// Rows per answer-card page; the starting value of PageSize.
		/// </summary>
		const int PAGE_SIZE = 5;

		INavigation _navigation;

		XLabs.Platform.Device.IDevice _device;

		Command saveTimeCommand;

		/// <summary>
		/// Resolves the exam, image and device services from the container. ExamGroups starts as an
		/// empty list so TotalCardPageNumberDisplay can be read before LoadQuestion fills it.
		/// TimerRunning starts true so a timer started later keeps ticking.
		/// </summary>
		public QuestionViewModel (INavigation navigation)
		{
			using (var scope = AppContainer.Container.BeginLifetimeScope())
			{
				_service = AppContainer.Container.Resolve<IExamService>();
				_image_service = AppContainer.Container.Resolve<IImageService>();
				_device = AppContainer.Container.Resolve<XLabs.Platform.Device.IDevice>();
			}


			_navigation = navigation;

			ExamGroups = new List<ExamQuestionGroup> ();

			TimerRunning = true;
			CurrentUsedSeconds = 0;
		}
			
		#region Properties

		string _exam_id;
		public string ExamId
		{
			get { return _exam_id; }
			set 
			{
				if (String.Equals (_exam_id, value))
					return;
				_exam_id = value;
				OnPropertyChanged ();
			}
		}

		string _answer_id;
		public string AnswerId
		{
			get { return _answer_id; }
			set 
			{
				if (String.Equals (_answer_id, value))
					return;
				_answer_id = value;
				OnPropertyChanged ();
			}
		}

		List<string> _answer;
		public List<string> Answer
		{
			get { return _answer; }
			set 
			{
				// Compared by reference, so changing items inside the same list raises nothing.
				if (_answer == value)
					return;
				_answer = value;
				OnPropertyChanged ();
			}
		}

		bool _is_submitted;
		/// <summary>
		/// LoadQuestion sets this from the exam status, and a successful ExecuteSaveTimeCommand
		/// sets it true. While it is true, SaveQuestion and SaveQuestions send nothing and the
		/// timer stops on its next tick.
		/// </summary>
		public bool IsSubmitted {
			get { return _is_submitted; }
			set
			{
				if (_is_submitted == value)
					return;
				_is_submitted = value;
				OnPropertyChanged ();
			}
		}

		bool _is_marked;
		public bool IsMarked {
			get { return _is_marked; }
			set
			{
				if (_is_marked == value)
					return;
				_is_marked = value;
				OnPropertyChanged ();
			}
		}

		string _exam_name;
		public string ExamName
		{
			get { return _exam_name; }
			set
			{
				if (String.Equals (_exam_name, value))
					return;
				_exam_name = value;
				OnPropertyChanged ();
			}
		}

		EnumExamType _exam_type;
		public EnumExamType ExamType {
			get { return _exam_type; }
			set
			{
				if (_exam_type == value)
					return;
				_exam_type = value;
				OnPropertyChanged ();
			}
		}

		EnumExamStatus _status;
		public EnumExamStatus ExamStatus
		{
			get { return _status; }
			set
			{
				if (_status == value)
					return;
				_status = value;
				OnPropertyChanged ();
			}
		}

		Model.Question [] _questions;
		/// <summary>
		/// There is no equality check here, so every assignment notifies. CurrentCount indexes this
		/// array, which LoadQuestion sorts by ID.
		/// </summary>
		public Model.Question [] Questions
		{
			get { return _questions; }
			set 
			{ 
				_questions = value;
				OnPropertyChanged ();
			}
		}

		List<ExamQuestionGroup> _exam_question_groups;
		/// <summary>
		/// Setting the list also refreshes the page display, which sums the pages of the groups
		/// before the current one.
		/// </summary>
		public List<ExamQuestionGroup> ExamGroups {
			get { return _exam_question_groups; }
			set
			{
				if (_exam_question_groups == value)
					return;
				_exam_question_groups = value;
				OnPropertyChanged (TotalCardPageNumberDisplayPropertyName);
				OnPropertyChanged ();
			}
		}

		int _exam_group_id;
		public int CurrentExamGroupID {
			get { return _exam_group_id; }
			set
			{
				if (_exam_group_id == value)
					return;
				_exam_group_id = value;
				OnPropertyChanged (TotalCardPageNumberDisplayPropertyName);
				OnPropertyChanged ();
			}
		}

		int _question_total_number;
		public int TotalQuestionNumber
		{
			get { return _question_total_number; }
			set
			{
				if (_question_total_number == value)
					return;
				_question_total_number = value;
				OnPropertyChanged ();
			}
		}

		bool _timer_running;
		/// <summary>
		/// The StartTimer callback reads this each minute and stops when it is false; both time
		/// commands set it false.
		/// </summary>
		public bool TimerRunning {
			get { return _timer_running; }
			set
			{
				if (_timer_running == value)
					return;
				_timer_running = value;
				OnPropertyChanged ();
			}
		}

		int _total_card_page_number;
		public int TotalCardPageNumber
		{
			get { return _total_card_page_number; }
			set
			{
				if (_total_card_page_number == value)
					return;
				_total_card_page_number = value;
				OnPropertyChanged (TotalCardPageNumberDisplayPropertyName);
				OnPropertyChanged ();
			}
		}

		/// <summary>
		/// Page position over the whole card: the page counts of all groups with an Id below
		/// CurrentExamGroupID, plus PageNumber within the current group. For example, groups of 7
		/// and 3 questions at PageSize 5 take 2 and 1 pages, so group 1 on page 1 reads "3/3" when
		/// TotalCardPageNumber is 3.
		/// </summary>
		public string TotalCardPageNumberDisplay
		{
			get
			{
				int page_number = 0;
				foreach (var e in ExamGroups.Where (e => 
					e.Id < CurrentExamGroupID
				))
				{
					page_number += (int)Math.Ceiling (((double)e.Questions.Count ()) / (double)PageSize);
				}
				return String.Format ("{0}/{1}", page_number + PageNumber, TotalCardPageNumber);
			}
			// Stores nothing; a differing value only raises the change so bindings re-read the
			// computed text.
			set 
			{
				if (String.Equals (TotalCardPageNumberDisplay, value)) 
					return;

				OnPropertyChanged (TotalCardPageNumberDisplayPropertyName);
			}
		}

		int _current_count;
		public int CurrentCount {
			get { return _current_count; }
			set
			{
				if (_current_count == value)
					return;
				_current_count = value;
				OnPropertyChanged ();
			}
		}

		string _current_count_display;
		public string CurrentCountDisplay {
			get { return _current_count_display; }
			set
			{
				if (_current_count_display == value)
					return;
				_current_count_display = value;
				OnPropertyChanged ();
			}
		}

		string _question_type;
		public string QuestionType
		{
			get { return _question_type; }
			set
			{
				if (_question_type == value)
					return;
				_question_type = value;
				OnPropertyChanged ();
			}
		}

		/// <summary>
		/// Created on first read and reused afterwards; it runs ExecuteSaveTimeCommand, the submit
		/// path.
		/// </summary>
		public Command SaveTimeCommand
		{
			get
			{ 
				return saveTimeCommand ?? (saveTimeCommand = new Command(async () => {
					await ExecuteSaveTimeCommand();
				}));
			}
		}

		string _question_content;
		public string QuestionContent
		{
			get { return _question_content; }
			set
			{
				if (_question_content == value)
					return;
				_question_content = value;
				// QuestionSource is built from this HTML, so its change is announced too.
				OnPropertyChanged(QuestionSourcePropertyName);
				OnPropertyChanged ();
			}
		}

		int _page_number;
		public int PageNumber
		{
			get { return _page_number; }
			set
			{
				if (_page_number == value)
					return;
				_page_number = value;
				OnPropertyChanged (TotalCardPageNumberDisplayPropertyName);
				OnPropertyChanged ();
			}
		}

		int _page_size = PAGE_SIZE;
		/// <summary>
		/// The new modifier hides an inherited member of the same name; code that uses this type
		/// gets this one.
		/// </summary>
		public new int PageSize
		{
			// Starts at PAGE_SIZE (5); the page display depends on it.
			get { return _page_size; }
			set 
			{
				if (_page_size == value)
					return;
				_page_size = value;
				OnPropertyChanged (TotalCardPageNumberDisplayPropertyName);
				OnPropertyChanged ();
			}
		}

		EnumQuestionType _type;
		public EnumQuestionType CurrentPageQuestionType
		{
			get { return _type; }
			set
			{
				if (_type == value)
					return;
				_type = value;
				OnPropertyChanged ();
			}
		}

		int _limit_seconds;
		public int LimitSeconds
		{
			get { return _limit_seconds; }
			set
			{ 
				if (_limit_seconds == value)
					return;
				_limit_seconds = value;
				OnPropertyChanged ();
			}
		}

		int _used_seconds;
		/// <summary>
		/// Seconds already used, as the server reports them. Both time commands add this to the
		/// time since ExamStartTime, and StartTimer subtracts it from LimitSeconds.
		/// </summary>
		public int UsedSeconds
		{
			get { return _used_seconds; }
			set
			{ 
				if (_used_seconds == value)
					return;
				_used_seconds = value;
				OnPropertyChanged ();
			}
		}

		int _current_seconds;
		public int CurrentUsedSeconds
		{
			get { return _current_seconds; }
			set
			{ 
				if (_current_seconds == value)
					return;
				_current_seconds = value;
				OnPropertyChanged ();
			}
		}

		double _total_score;
		public double TotalScore
		{
			get { return _total_score; }
			set
			{ 
				if (_total_score == value)
					return;
				_total_score = value;
				OnPropertyChanged (TotalPercentagePropertyName);
				OnPropertyChanged ();
			}
		}

		double _total_value;
		public double TotalValue
		{
			get { return _total_value; }
			set
			{ 
				if (_total_value == value)
					return;
				_total_value = value;
				OnPropertyChanged (TotalPercentagePropertyName);
				OnPropertyChanged ();
			}
		}

		/// <summary>
		/// Whole percent of TotalScore over TotalValue, e.g. 45 of 60 gives 75. Math.Round sends
		/// halves to the even number by default, so 12.5 becomes 12. The setter stores nothing and
		/// only raises the change.
		/// </summary>
		public double TotalPercentage
		{
			get { return Math.Round (TotalScore * 100.0 / TotalValue); }
			set
			{ 
				if (TotalPercentage == value)
					return;
				OnPropertyChanged (TotalPercentagePropertyName);
			}
		}

		DateTime _start;
		public DateTime ExamStartTime
		{
			get { return _start; }
			set
			{ 
				if (DateTime.Equals (_start, value))
					return;
				_start = value;
				OnPropertyChanged ();
			}
		}

		/// <summary>
		/// A new source is built on every read from the current QuestionContent.
		/// </summary>
		public WebViewSource QuestionSource
		{
			get
			{
				HtmlWebViewSource source = new HtmlWebViewSource ();

				if (QuestionContent != null) {
					// The host goes in front of every path: `src="/a.png"` becomes `src="` +
					// SERVER_HOST + `/a.png"`.
					source.Html = QuestionContent.Replace ("src=\"", "src=\"" + ConstantValue.SERVER_HOST);
				} else {
					source.Html = String.Empty;
				}

				return source;
			}
		}

		double _distinction_number_per;
		public double DistinctionNumberPer {
			get
			{
				return _distinction_number_per;
			}

			set 
			{
				if (_distinction_number_per == value)
					return;

				_distinction_number_per = value;

				OnPropertyChanged ();
			}
		}

		double _pass_number_per;
		public double PassNumberPer {
			get
			{
				return _pass_number_per;
			}

			set 
			{
				if (_pass_number_per == value)
					return;

				_pass_number_per = value;

				OnPropertyChanged ();
			}
		}

		double _fail_number_per;
		public double FailNumberPer {
			get
			{
				return _fail_number_per;
			}

			set 
			{
				if (_fail_number_per == value)
					return;

				_fail_number_per = value;

				OnPropertyChanged ();
			}
		}

		#endregion

		/// <summary>
		/// Opens the photo picker at up to 1024 pixels. For a picked photo, the continuation works
		/// out rotation, resizes, uploads, adds the path to the question that was current when the
		/// picker opened, and caches the bytes on disk. It returns the picked file even when a
		/// later step fails, since that failure is only logged.
		/// </summary>
		public async Task<MediaFile> SelectPicture()
		{
			var mediaPicker = _device.MediaPicker;
			// The question shown now: the user may move on while the photo uploads.
			var question = Questions [CurrentCount];

			var task = await mediaPicker.SelectPhotoAsync(new CameraMediaStorageOptions {
				DefaultCamera = CameraDevice.Front,
				MaxPixelDimension = 1024
			}).ContinueWith((t) => {
				// A cancelled or faulted pick returns null and leaves the question untouched.
				if (!t.IsFaulted && !t.IsCanceled) {
					var mediaFile = t.Result;

					// Save bitmap cache
					try {
						
						using (MemoryStream ms = new MemoryStream()) {

							// Is rotation needed?
							bool rotationNeeded = false;
							ExifLib.ExifOrientation orientation = (ExifLib.ExifOrientation)mediaFile.Exif.Orientation;
							// Rotation is needed unless the EXIF orientation is TopLeft or the
							// enum's default value.
							if (orientation == ExifLib.ExifOrientation.TopLeft || orientation == default(ExifLib.ExifOrientation)) {
								rotationNeeded = false;
							} else {
								rotationNeeded = true;
							}

							mediaFile.Source.CopyTo (ms);

							// Resize image to upload
							byte[] imageBytes = ms.ToArray ();

							// Both size bounds take UPLOAD_IMAGE_HEIGHT.
							byte[] resizedImageBytes = DependencyService.Get<IPicture> ()
								.ResizeImage(imageBytes, ConstantValue.UPLOAD_IMAGE_HEIGHT, ConstantValue.UPLOAD_IMAGE_HEIGHT, rotationNeeded).Result;

							var imageId = UploadImageAsync(resizedImageBytes).Result;
							// The server path (a null one throws and is logged) joins that question's answers.
							if (question.Answer == null)
								question.Answer = new List<string> ();
							// Removing the host stores a relative path; LoadQuestion adds
							// SERVER_HOST back before fetching.
							question.Answer.Add (imageId.Replace (ConstantValue.SERVER_HOST, String.Empty));
							// The disk cache key is the id as returned, host included.
							var result = DependencyService.Get<IPicture> ().SavePictureToDiskAsync (imageId, resizedImageBytes).Result;
						}

					} catch (Exception ex) {
						LogMessage.Log (ex.Message);
					}
					return mediaFile;
				}
				return null;
			});

			return task;
		}

		/// <summary>
		/// Fetches the exam for ExamId and fills the view model: its name, status, time, scores,
		/// sorted questions, card groups and answer images. An API error becomes a toast and leaves
		/// the properties as they were. Network exceptions show the network error; any other
		/// exception is logged and shown as a server-error toast.
		/// </summary>
		public async Task LoadQuestion()
		{
			ServiceResponse<ExamQuestion> response = null;

			try
			{
				response = await _service.GetQuestionList (ExamId);

				if (response.Error != null) {
					await DisplayApiExceptionToast (response.Error.Errors);
				} else {
					ExamName = response.Value.ExamName;
					AnswerId = response.Value.AnswerId;
					ExamStatus = response.Value.Status;
					// Any status other than Released counts as submitted; only Marked sets
					// IsMarked.
					IsSubmitted = ExamStatus != EnumExamStatus.Released;
					IsMarked = ExamStatus == EnumExamStatus.Marked;
					LimitSeconds = response.Value.LimitSeconds;
					UsedSeconds = response.Value.UsedSeconds;
					TotalScore = response.Value.TotalScore;
					TotalValue = response.Value.TotalValue;
					// Sorting by ID gives CurrentCount a fixed order; the question at CurrentCount
					// is then flagged as under answer.
					Questions = response.Value.Questions.OrderBy (q => q.ID).ToArray ();
					Questions [CurrentCount].IsUnderAnswer = true;

					TotalQuestionNumber = Questions.Count ();

					// The answer card's groups, one a type in the order 单选, 多选, 判断, 填空, 问答,
					// with Ids 0, 1, 2... and PageSize rows a page.
					var types = new [] { EnumQuestionType.单选, EnumQuestionType.多选, EnumQuestionType.判断, EnumQuestionType.填空, EnumQuestionType.问答 };
					var groups = new List<ExamQuestionGroup> ();
					foreach (var type in types) {
						var questions = Questions.Where (q => q.QuestionType == type.ToString ()).ToList ();
						// Ids come from groups.Count at the time of adding, so a type with no
						// questions leaves no gap. With no 多选 questions, for example, 判断 gets Id
						// 1.
						if (questions.Count > 0)
							groups.Add (new ExamQuestionGroup { Id = groups.Count, QuestionType = type.ToString (), Questions = questions });
					}
					ExamGroups = groups;
					// The sum of each group's own page count: 11 and 4 questions at PageSize 5
					// give 3 + 1 = 4 pages.
					TotalCardPageNumber = groups.Sum (g => (int)Math.Ceiling (g.Questions.Count / (double)PageSize));

					// Answer images (the server paths in Answer of 填空 and 问答) are fetched one at a
					// time. A failed fetch leaves Bytes null.
					foreach (Question q in this.Questions) {
						if (q.Answer != null && (q.QuestionType == EnumQuestionType.填空.ToString () || q.QuestionType == EnumQuestionType.问答.ToString ()))
						{
							q.Images = new List<QuestionImage> ();
							// Empty entries are skipped. Each fetch is awaited before the next
							// starts, so loading finishes only after all images are fetched.
							foreach (var path in q.Answer.Where (a => !String.IsNullOrEmpty (a)))
								q.Images.Add (new QuestionImage { Path = path, Bytes = await this.FetchImageAsync (ConstantValue.SERVER_HOST + path) });
						}
					}
				}
			}
			catch(WebException webex)
			{
				await DisplayNetworkError();
			}
			catch(HttpRequestException httpex)
			{
				await DisplayNetworkError();
			}
			catch(Exception ex)
			{
				LogMessage.Log (ex.Message);
				await DisplayToast (ToastNotificationType.Error, ConstantValue.ALERT_ERROR, ConstantValue.ALERT_ERROR_SERVER);
			}
		}

		/// <summary>
		/// Marks the question as a favourite on the server and shows a confirmation toast; failures
		/// get the same toasts and logging as in LoadQuestion.
		/// </summary>
		public async Task AddFavouriteQuestion(string questionId)
		{
			ServiceResponse<bool> response = null;

			try
			{
				response = await _service.UpdateFavourite(questionId, true);

				if (response.Error == null) {
					await DisplayToast (ToastNotificationType.Info, ConstantValue.ALERT_INFO, "已收藏到错题本");
				} else {
					await DisplayApiExceptionToast (response.Error.Errors);
				}
			}
			catch(WebException webex)
			{
				await DisplayNetworkError();
			}
			catch(HttpRequestException httpex)
			{
				await DisplayNetworkError();
			}
			catch(Exception ex)
			{
				LogMessage.Log (ex.Message);
				await DisplayToast (ToastNotificationType.Error, ConstantValue.ALERT_ERROR, ConstantValue.ALERT_ERROR_SERVER);
			}
		}

		/// <summary>
		/// Returns the image bytes. An API error gives null with no toast; an exception gives null
		/// after the network or server-error toast.
		/// </summary>
		public async Task<byte[]> FetchImageAsync(string url)
		{
			byte[] imgdata = null;

			ServiceResponse<byte[]> response = null;

			try
			{
				response = await _image_service.FetchImage (url);

				if (response.Error == null) {
					imgdata = response.Value;
				}
			}
			catch(WebException webex)
			{
				await DisplayNetworkError();
			}
			catch(HttpRequestException httpex)
			{
				await DisplayNetworkError();
			}
			catch(Exception ex)
			{
				LogMessage.Log (ex.Message);
				await DisplayToast (ToastNotificationType.Error, ConstantValue.ALERT_ERROR, ConstantValue.ALERT_ERROR_SERVER);
			}

			return imgdata;
		}

		/// <summary>
		/// Returns the server's value for the uploaded image, which SelectPicture strips of
		/// SERVER_HOST. Every error shows a toast and gives null.
		/// </summary>
		public async Task<string> UploadImageAsync(byte[] imageBytes)
		{
			ServiceResponse<string> response = null;

			try
			{
				response = await _image_service.UploadAnswerImage (imageBytes);

				if (response.Error == null) {
					return response.Value;
				} else {
					await DisplayApiExceptionToast (response.Error.Errors);
					return null;
				}
			}
			catch(WebException webex)
			{
				await DisplayNetworkError();
			}
			catch(HttpRequestException httpex)
			{
				await DisplayNetworkError();
			}
			catch(Exception ex)
			{
				LogMessage.Log (ex.Message);
				await DisplayToast (ToastNotificationType.Error, ConstantValue.ALERT_ERROR, ConstantValue.ALERT_ERROR_SERVER);
			}

			return null;
		}

		/// <summary>
		/// Saves only the question at CurrentCount, and only while the exam is not submitted and
		/// AnswerChanged reports a difference.
		/// </summary>
		public async Task SaveQuestion()
		{
			ServiceResponse<bool> response = null;

			try
			{
				if (IsSubmitted == false) {
					
					Model.Question target = Questions [CurrentCount];

					// Check if answer is changed
					if (AnswerChanged(target)) {
						response = await _service.SaveQuestion (target);

						// Response
						if (response.Error != null) {
							await DisplayApiExceptionToast (response.Error.Errors);
						} else {
							// What the server now holds, so the next check sees no change.
							target.AnswerString = String.Join (",", target.Answer ?? new List<string> ());
						}
					}
				}
			}
			catch(WebException webex)
			{
				await DisplayNetworkError();
			}
			catch(HttpRequestException httpex)
			{
				await DisplayNetworkError();
			}
			catch(Exception ex)
			{
				await DisplayToast (ToastNotificationType.Error, ConstantValue.ALERT_ERROR, ConstantValue.ALERT_ERROR_SERVER);
				LogMessage.Log (ex.Message);
			}
		}

		/// <summary>
		/// Collects every changed question and sends them in one request, which goes out even when
		/// the list is empty. On success, each sent question's AnswerString is reset in the same
		/// comma-joined form that AnswerChanged builds.
		/// </summary>
		public async Task SaveQuestions()
		{
			ServiceResponse<bool> response = null;

			try
			{
				if (IsSubmitted == false) {

					List<Model.Question> dirtyList = new List<Model.Question>();

					Model.Question [] questions = Questions;

					foreach (Model.Question question in questions)
					{
						// Check if answer is changed
						if (AnswerChanged(question)) {
							dirtyList.Add (question);
						}
					}

					response = await _service.SaveMultipleQuestions (dirtyList);

					// Response
					if (response.Error != null) {
						await DisplayApiExceptionToast (response.Error.Errors);
					} else {
						foreach (Model.Question question in dirtyList)
							question.AnswerString = String.Join (",", question.Answer ?? new List<string> ());
					}
				}
			}
			catch(WebException webex)
			{
				await DisplayNetworkError();
			}
			catch(HttpRequestException httpex)
			{
				await DisplayNetworkError();
			}
			catch(Exception ex)
			{
				await DisplayToast (ToastNotificationType.Error, ConstantValue.ALERT_ERROR, ConstantValue.ALERT_ERROR_SERVER);
				LogMessage.Log (ex.Message);
			}
		}

		/// <summary>
		/// This is async void, so callers cannot await it or see when it finishes. Errors are
		/// handled inside. The request is keyed by ExamId.
		/// </summary>
		public async void LoadExamStatistics()
		{
			ServiceResponse<ExamStatistic> response = null;

			try
			{
				response = await _service.GetExamStatistics (this.ExamId);

				if (response.Error != null) {
					await DisplayApiExceptionToast (response.Error.Errors);
				} else {
					// Rounded to whole percents with halves going to the even number, e.g. 2.5
					// gives 2 and 3.5 gives 4.
					DistinctionNumberPer = Math.Round (response.Value.DistinctionNumberPer);
					PassNumberPer = Math.Round (response.Value.PassNumberPer);
					FailNumberPer = Math.Round (response.Value.FailNumberPer);
				}
			}
			catch(WebException webex)
			{
				await DisplayNetworkError();
			}
			catch(HttpRequestException httpex)
			{
				await DisplayNetworkError();
			}
			catch(Exception ex)
			{
				LogMessage.Log (ex.Message);
				await DisplayToast (ToastNotificationType.Error, ConstantValue.ALERT_ERROR, ConstantValue.ALERT_ERROR_SERVER);
			}
		}

		/// <summary>
		/// Counts the questions for which AnsweredQuestion is false, so a question whose entries
		/// are all empty counts as unanswered.
		/// </summary>
		public int NotAnsweredQuestions()
		{
			int count = 0;

			foreach (Model.Question q in this.Questions) {
				if (AnsweredQuestion (q) == false) {
					count++;
				}
			}

			return count;
		}

		/// <summary>
		/// The submit path. It saves the changed answers and then the total used time, sets
		/// IsSubmitted, tells subscribers and pops back past the exam pages. It does nothing when
		/// the top page is not an exam page.
		/// </summary>
		public async Task ExecuteSaveTimeCommand()
		{
			ServiceResponse<bool> response = null;

			try
			{
				var page = _navigation.NavigationStack.LastOrDefault ();

				// Last page is not question sheet pages (the timer may fire after the exam was left)
				if (!IsExamPage (page)) {
					return;
				}

				// Stops the countdown at its next tick, even if the saves below fail.
				TimerRunning = false;
				TimeSpan elapsed = DateTime.Now - ExamStartTime;
				// Only the Hours, Minutes and Seconds parts of the span are counted, plus
				// UsedSeconds. For example, 1 h 2 min 3 s with UsedSeconds 100 gives 3723 + 100 =
				// 3823.
				int elapsedSeconds = elapsed.Hours * 60 * 60 + elapsed.Minutes * 60 + elapsed.Seconds + UsedSeconds;

				// 交卷: the changed answers, then the used time, which submits the sheet.
				await SaveQuestions ();
				// The time is sent even if SaveQuestions failed, since that method handles its own
				// errors and does not throw.
				response = await _service.SaveExamTime (AnswerId, elapsedSeconds.ToString ());

				// Response
				if (response.Error != null) {
					await DisplayApiExceptionToast (response.Error.Errors);
				} else {
					IsSubmitted = true;
					// Subscribers receive the ExamId of the submitted exam.
					MessagingCenter.Send<QuestionViewModel, string> (this, ConstantValue.MSG_EXAM_SUBMITTED, ExamId);
					// Back to the list the exam was opened from.
					while (IsExamPage (_navigation.NavigationStack.LastOrDefault ())) {
						await _navigation.PopAsync ();
					}
				}
			}
			catch(WebException webex)
			{
				await DisplayNetworkError();
			}
			catch(HttpRequestException httpex)
			{
				await DisplayNetworkError();
			}
			catch(Exception ex)
			{
				// Other exceptions are only logged, with no toast.
				LogMessage.Log (ex.Message);
			}
		}

		/// <summary>
		/// Null is not an exam page, so an empty stack ends the pop loop.
		/// </summary>
		static bool IsExamPage (Page page)
		{
			return page is ExamDetailPage || page is AnswerCardPage || page is AnswerSheetPage;
		}

		public async Task ExecuteSaveAnswerTimeCommand()
		{
			ServiceResponse<bool> response = null;

			try
			{
				// Only the used time, without submitting and without ExecuteSaveTimeCommand's
				// navigation-stack check, so it always saves.
				TimerRunning = false;
				TimeSpan elapsed = DateTime.Now - ExamStartTime;
				int elapsedSeconds = elapsed.Hours * 60 * 60 + elapsed.Minutes * 60 + elapsed.Seconds + UsedSeconds;

				response = await _service.SaveAnswerTime (AnswerId, elapsedSeconds.ToString ());

				// Response
				if (response.Error != null) {
					await DisplayApiExceptionToast (response.Error.Errors);
				}
			}
			catch(WebException webex)
			{
				await DisplayNetworkError();
			}
			catch(HttpRequestException httpex)
			{
				await DisplayNetworkError();
			}
			catch(Exception ex)
			{
				LogMessage.Log (ex.Message);
			}
		}

		/// <summary>
		/// True once any entry is non-empty; a null list or a list of only empty entries counts as
		/// unanswered.
		/// </summary>
		public bool AnsweredQuestion(Model.Question question)
		{
			bool isAnswered = false;

			if (question.Answer == null) {
				isAnswered = false;
			} else {
				// answer is not empty
				foreach (string answer in question.Answer) {
					if (!String.IsNullOrEmpty(answer)) {
						isAnswered = true;
						break;
					}
				}
			}

			return isAnswered;
		}

		/// <summary>
		/// Joins Answer with commas and compares the result with AnswerString, ignoring case; null
		/// on either side counts as empty. For example, ["A","B"] against "a,b" is unchanged, while
		/// ["", ""] gives "," and counts as changed against an empty AnswerString.
		/// </summary>
		public bool AnswerChanged(Model.Question question)
		{
			string oldAnswer = question.AnswerString == null ? String.Empty : question.AnswerString;
			string newAnswer = String.Empty;

			if (question.Answer != null) {
				foreach (string elem in question.Answer)
				{
					newAnswer += elem + ",";
				}
			}
			if (newAnswer.Length > 0)
				newAnswer = newAnswer.Substring (0, newAnswer.Length - 1);

			if (String.Compare (oldAnswer, newAnswer, StringComparison.OrdinalIgnoreCase) == 0) {
				return false;
			} else {
				return true;
			}
		}
			
		public void StartTimer()
		{
			// Starts only for an unsubmitted exam that has a limit, where 0 means no limit, and
			// time left.
			if (IsSubmitted == false && LimitSeconds != 0 && LimitSeconds > UsedSeconds) {
				int remainingSeconds = LimitSeconds - UsedSeconds;

				// The callback captures remainingSeconds and keeps it across ticks; returning
				// false ends the timer.
				Device.StartTimer (TimeSpan.FromSeconds (60), () => {
					// subtract one minute
					remainingSeconds -= 60;

					// The minute is taken off before this check, so a stopped timer still counts
					// its last tick.
					if (IsSubmitted || TimerRunning == false) {
						return false;
					}

					// Integer division makes this true for 300 to 359 seconds left, which a
					// 60-second step hits at most once. Starting from 1800, the tick at 300 shows
					// the warning with 300.
					if (remainingSeconds / 60 == 5) {
						DisplayToast(ToastNotificationType.Info, ConstantValue.ALERT_INFO, 
							String.Format("您还剩下{0}秒的答题时间，请检查答题卡是否填写完毕", remainingSeconds));
					}

					// At zero or below, an unsubmitted exam gets a toast and then
					// ExecuteSaveTimeCommand, which is not awaited. The callback returns false at
					// once while the submit runs, and that command still checks the top page
					// first.
					if (remainingSeconds <= 0) {
						if(IsSubmitted == false) {
							DisplayToast(ToastNotificationType.Info, ConstantValue.ALERT_INFO, "时间到，答题卡将自动提交！");
							// execute saveandsubmit answer command
							ExecuteSaveTimeCommand();
						}
						return false;
					}

					return true;
				});
			}
		}
	}
}
