/*
 * Holds one subject's answer cards for binding and sends a card to the teacher. LoadExams fetches
 * the created exams from the exam service, keeps those whose subject id text equals SubjectId,
 * newest first, and replaces ExamNewList. SendExamToTeacher calls the service, reloads the list on
 * success and then shows a toast. Network failures show a network error and other exceptions are
 * only logged. SubjectId must be set before loading, or nothing matches.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Autofac;
using BrireRel.Repository.Abstract;
using BrireRel.Dependency;
using BrireRel.Helpers;
using BrireRel.Model;
using Refractored.Xam.Settings;
using BrireRel.Network;
using Newtonsoft.Json;
using Xamarin.Forms;
using Toasts.Forms.Plugin.Abstractions;

namespace BrireRel.ViewModels
{
	/// <summary>
	/// Answer card list viewmodel.
	/// </summary>
	public class CreateAnswerCardListViewModel : ViewModelBase
	{
		private readonly IExamService _service;
		/// <summary>
		/// Initializes a new instance of the <see cref="CreateAnswerCardListViewModel"/> class.
		/// </summary>
		public CreateAnswerCardListViewModel()
		{

			using (var scope = AppContainer.Container.BeginLifetimeScope ()) {
				_service = AppContainer.Container.Resolve<IExamService> ();
			}
			// Starts empty so bindings and GetOneExam work before the first load.
			ExamNewList = new ObservableCollection<ExamNew> ();
		}

		/// <summary>
		/// The exam list property name.
		/// </summary>
		public static string ExamNewListPropertyName = "ExamNewList";
		private ObservableCollection<ExamNew> examNewList;
		/// <summary>
		/// Gets or sets the list of exams.
		/// </summary>
		public ObservableCollection<ExamNew> ExamNewList {
			get { return examNewList; }
			set {
				// Assigning the same instance raises no change notification.
				if (examNewList == value)
					return;
				examNewList = value;
				OnPropertyChanged (ExamNewListPropertyName);
			}
		}
		private string subjectId;
		public string SubjectId {
			get { return subjectId; }
			set {
				if (String.Equals (subjectId, value))
					return;
				subjectId = value;
				OnPropertyChanged ("SubjectId");
			}
		}

		public ExamNew GetOneExam(string id){
			foreach (ExamNew e in ExamNewList) {
				// Ids are compared as text, so id must equal Id.ToString() exactly; when no exam
				// matches, the method returns null.
				if (e.Id.ToString () == id) {
					return e;
				}
			}
			return null;
		}


		public async Task SendExamToTeacher (string examId){
			try
			{
				// IsLoading stays true through both the reload and the toast, and finally clears
				// it even when an exception is thrown.
				IsLoading = true;
				var response = await _service.SendAnswerCardToTeacher(examId);
				if (response.Error == null){
					// Reloaded so the sent card loses its draft buttons (before the toast's 3 s).
					await LoadExams();
					await DisplayToast(ToastNotificationType.Success, ConstantValue.ALERT_INFO, ConstantValue.ALERT_INFO_ANSWERCARD_SUBMITTED);
				}
				else
				{
					await DisplayApiExceptionToast(response.Error.Errors);
				}	
			}
			catch (WebException e)
			{
				await DisplayNetworkError();
			}
			catch (HttpRequestException e)
			{
				await DisplayNetworkError();
			}

			catch(Exception e)
			{
				// Failures that are not network errors are only logged, and the user sees no
				// message.
				LogMessage.Log(e.Message);
			}
			finally
			{
				IsLoading = false;
			}
		}
		/// <summary>
		/// Loads the representative's answer cards of this subject.
		/// </summary>
		public async Task LoadExams ()
		{

			try
			{
				var response = await _service.GetKdbCreatedExam();
				if (response.Error == null){
					// A new collection replaces the old one so the setter notifies bindings; items
					// are sorted by CreatedOn descending.
					ExamNewList = new ObservableCollection<ExamNew>(response.Value.Where(e => e.SubjectId.ToString() == SubjectId).OrderByDescending(e=>e.CreatedOn));
				}
				else
				{
					await DisplayApiExceptionToast(response.Error.Errors);
				}	
			}
			catch (WebException e)
			{
				await DisplayNetworkError();
			}
			catch (HttpRequestException e)
			{
				await DisplayNetworkError();
			}

			catch(Exception e)
			{
				LogMessage.Log(e.Message);
			}

		}

	}
}
