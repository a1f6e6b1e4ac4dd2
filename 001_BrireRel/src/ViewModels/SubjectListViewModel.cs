using System;
using Xamarin.Forms;
using BrireRel.Repository.Abstract;
using System.Collections.Generic;
using BrireRel.Model;
using BrireRel.Network;
using System.Net.Http;
using System.Net;
using Autofac;

namespace BrireRel.ViewModels
{
	public class SubjectListViewModel: ViewModelBase
	{
		readonly IExamService _service;
		IEnumerable<Subject> _subjects;

		public SubjectListViewModel ()
		{
			using (var scope = AppContainer.Container.BeginLifetimeScope())
			{            
				_service = AppContainer.Container.Resolve<IExamService>();
			}
			_subjects = new List<Subject> ();
		}

		public IEnumerable<Subject> Subjects {
			get{
				return _subjects;
			}
			set{
				// The same reference means no change, so no PropertyChanged is raised.
				if (_subjects == value) {
					return;
				} else {
					_subjects = value;
					OnPropertyChanged ("Subjects");
				}
			}
		}

		/// <summary>
		/// On an error reply or a failure it shows the error and leaves Subjects as it was
		/// (empty at first).
		/// </summary>
		public async System.Threading.Tasks.Task LoadSubjects(){
			var subjects = await LoadListAsync (() => _service.Subjects ());
			if (subjects != null) {
				Subjects = subjects;
			}
		}		
	}
}
