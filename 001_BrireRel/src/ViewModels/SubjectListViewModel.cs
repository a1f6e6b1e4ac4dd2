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

		public async System.Threading.Tasks.Task LoadSubjects(){
			ServiceResponse<IEnumerable<Subject>> response = await _service.GetSubjects ();

			// Any non-success status throws and leaves Subjects as it was. The exception message
			// is the failure code's name.
			if (response.Status.StatusCode != EnumStatusCode.Success) {
				throw new WebException (EnumWebExceptionCode.ServerReturnFailure.ToString());
			} else {
				Subjects = response.ResponseData;
			}
		}		
	}
}
