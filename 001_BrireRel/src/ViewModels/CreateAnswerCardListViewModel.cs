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
using BrireRel.SQLite.Service;
using Refractored.Xam.Settings;
using BrireRel.Network;
using Newtonsoft.Json;
using Xamarin.Forms;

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
			// Start with an empty collection so GetOneExam and bindings have a list to read before
			// LoadExams has run.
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
				// Reference comparison: assigning the same instance raises no change notification,
				// while any new collection always does.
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
				// Setting the same text, or null over null, raises no notification.
				if (String.Equals (subjectId, value))
					return;
				subjectId = value;
				OnPropertyChanged ("SubjectId");
			}
		}

		/// <summary>
		/// Matches on the string form of Id. Returns null when nothing matches, including when the
		/// list is empty.
		/// </summary>
		public ExamNew GetOneExam(string id){
			foreach (ExamNew e in ExamNewList) {
				if (e.Id.ToString () == id) {
					return e;
				}
			}
			return null;
		}


		public async Task SendExamToTeacher (string examId){
			try
			{
				var response = await _service.SendExamToTeacher(examId);
				if (response.Success){
					DependencyService.Get<IMessage>().ShortAlert("发送成功！");
					// Busy flags are reset and OnRequestComplete is raised only after a successful
					// send.
					IsBusy = false;
					IsNotBusy = true;
					if (OnRequestComplete != null)
						OnRequestComplete(this, null);
				}
				else
				{
					DependencyService.Get<IMessage>().ShortAlert("发送失败！");
				}	
			}
			catch (WebException e)
			{
				// Network errors are not rethrown. If HandleNetworkException does not handle one,
				// the message only reaches debug output.
				if (!HandleNetworkException(e))
					Debug.WriteLine(e.Message);
			}
			catch (HttpRequestException e)
			{
				if (!HandleNetworkException(e))
					Debug.WriteLine(e.Message);
			}

			catch(Exception e)
			{
				Debug.WriteLine(e.Message);
			}
		}
		/// <summary>
		/// Loads the exams.
		/// </summary>
		public async Task LoadExams ()
		{

			try
			{
				var response = await _service.GetDraftExamListAsync();
				if (response.Success){
					// Replacing the whole collection, newest CreatedOn first, goes through the
					// setter so bindings get one change notification.
					ExamNewList = new ObservableCollection<ExamNew>(response.Value.OrderByDescending(e=>e.CreatedOn));
				}
				else
				{
					DependencyService.Get<IMessage>().ShortAlert("发送失败！");
				}	
			}
			catch (WebException e)
			{
				if (!HandleNetworkException(e))
					Debug.WriteLine(e.Message);
			}
			catch (HttpRequestException e)
			{
				if (!HandleNetworkException(e))
					Debug.WriteLine(e.Message);
			}

			catch(Exception e)
			{
				Debug.WriteLine(e.Message);
			}

		}

	}
}
