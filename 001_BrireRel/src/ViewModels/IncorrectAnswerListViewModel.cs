/*
 * Keeps the favourite questions fetched through IExamService together with a filtered view of them
 * for display. It also keeps subject and knowledge-point choices read from settings. The
 * constructor resolves the service, fills the choice lists and starts both question collections
 * empty. LoadFavouriteQuestions replaces both collections with the server's list. FavouriteAnswers
 * is the full set and Answers is what LoadFilterQuestions derives from it, so each filter starts
 * from the full set rather than compounding earlier ones.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Autofac;
using BrireRel.Model;
using BrireRel.Repository.Abstract;
using BrireRel.Helpers;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Net.Http;
using System.Net;
using System.Linq;


namespace BrireRel.ViewModels
{
	public class IncorrectAnswerListViewModel : ViewModelBase
	{
		IExamService _service;

        public IncorrectAnswerListViewModel()
        {
            // Resolve is called on the root container rather than on the scope this block opens.
            using (AppContainer.Container.BeginLifetimeScope())
            {
                this._service = AppContainer.Container.Resolve<IExamService>();
            }

            // This runs before the question collections exist. It is safe because it only sets and
            // fills Subjects and KnowledgeGroups.
            LoadMetaData();

            this.FavouriteAnswers = new ObservableCollection<FavouriteQuestion>();
            this.Answers = new ObservableCollection<FavouriteQuestion>();
        }

        #region FIELDS
        public static string FavouriteAnswersPropertyName = "FavouriteAnswers";
        public static string AnswersPropertyName = "Answers";

        ObservableCollection<FavouriteQuestion> _favouriteAnswer;
        ObservableCollection<FavouriteQuestion> _answers;
        List<string> _subject;
        List<string> _knowledgeGroup;
        #endregion

        #region PROPERTY
        public ObservableCollection<FavouriteQuestion> FavouriteAnswers
        {
            get { return _favouriteAnswer; }
            set
            {
                // All four setters compare by reference, so a new collection or list with the same
                // items still notifies.
                if (_favouriteAnswer == value)
                    return;

                _favouriteAnswer = value;
                OnPropertyChanged("FavouriteAnswers");
            }
        }

        public ObservableCollection<FavouriteQuestion> Answers
        {
            get { return _answers; }
            set
            {
                if (_answers == value)
                    return;

                _answers = value;
                OnPropertyChanged("Answers");
            }
        }

        public List<string> Subjects
        {
            get { return _subject; }
            set
            {
                if (_subject == value)
                    return;

                _subject = value;
                OnPropertyChanged("Subjects");
            }
        }

        public List<string> KnowledgeGroups
        {
            get { return _knowledgeGroup; }
            set
            {
                if (_knowledgeGroup == value)
                    return;

                _knowledgeGroup = value;
                OnPropertyChanged("KnowledgeGroups");
            }
        }
        #endregion

        /// <summary>
        /// Rebuilds both lists from separator-joined settings strings and drops empty pieces. A
        /// leading, trailing or doubled separator therefore adds no blank entry: pieces A, empty,
        /// B, empty keep only A and B. An empty setting gives an empty list.
        /// </summary>
        private void LoadMetaData()
        {
            this.Subjects = new List<string>();
            this.KnowledgeGroups = new List<string>();

            string[] subjects = Settings.SubjectListSettings.Split(ConstantValue.STRING_SEPARATER);
            foreach (string item in subjects)
            {
                if (!string.IsNullOrEmpty(item))
                {
                    Subjects.Add(item);
                }
            }

            string[] knowledgeGroups = Settings.KnowledgeListSettings.Split(ConstantValue.STRING_SEPARATER);
            foreach (string item in knowledgeGroups)
            {
                if (!string.IsNullOrEmpty(item))
                {
                    KnowledgeGroups.Add(item);
                }
            }
        }

        /// <summary>
        /// The enum names 科目 and 知识点 act as "no filter" values for subject and knowledge point.
        /// With both unfiltered, Answers becomes the very same FavouriteAnswers instance. With only
        /// a subject, questions whose Subject equals it are kept. With only a knowledge value,
        /// questions whose Kps contains it are kept. With both, both tests must pass.
        /// </summary>
        public void LoadFilterQuestions(string subject, string knowledge)
        {
            // Filtering a snapshot list gives results in fresh collections that are separate from
            // FavouriteAnswers.
            var answers = FavouriteAnswers.ToList();

            if (subject == EnumSchoolMetaType.科目.ToString())
            {
                if (knowledge == EnumSchoolMetaType.知识点.ToString())
                {
                    this.Answers = FavouriteAnswers;
                    return;
                }
                else
                {
                    this.Answers = ConvertToCollection(answers.Where(a => a.Kps.Contains(knowledge)));
                    return;
                }
            }

            if (knowledge == EnumSchoolMetaType.知识点.ToString())
            {
                this.Answers = ConvertToCollection(answers.Where(a => a.Subject == subject));
                return;
            }

            this.Answers = ConvertToCollection(answers.Where(a => a.Kps.Contains(knowledge) && a.Subject == subject));
        }

        /// <summary>
        /// This removes only from FavouriteAnswers. Answers shows the removal only when it is the
        /// same instance, after an unfiltered LoadFilterQuestions. Otherwise it keeps the question
        /// until the next filter or load.
        /// </summary>
        public void RemoveFavouriteQuestionLocal(FavouriteQuestion question)
        {
            this.FavouriteAnswers.Remove(question);
        }

        /// <summary>
        /// Copies items into a new ObservableCollection in their enumeration order. Enumerating
        /// here runs any deferred Where immediately.
        /// </summary>
        ObservableCollection<FavouriteQuestion> ConvertToCollection(IEnumerable<FavouriteQuestion> questions)
        {
            var collection = new ObservableCollection<FavouriteQuestion>();
            foreach (var item in questions)
            {
                collection.Add(item);
            }
            return collection;
        }

        public async Task LoadFavouriteQuestions()
        {
            try
            {
                // On an error reply or an exception both collections keep their previous
                // contents.
                var serviceResponse = await _service.GetFavourite();
                if (serviceResponse.Error == null)
                {
                    // Two separate collections are built, so changes to one do not appear in the
                    // other until a filter sets Answers again.
                    this.FavouriteAnswers = ConvertToCollection(serviceResponse.Value);
                    this.Answers = ConvertToCollection(serviceResponse.Value);
                    return;
                }
                await DisplayApiExceptionToast(serviceResponse.Error.Errors);
            }
            catch (WebException wex)
            {
                // Network failures show a message but are not logged. Any other exception is only
                // logged, with no message shown.
                await DisplayNetworkError();
            }
            catch (HttpRequestException hrex)
            {
                await DisplayNetworkError();
            }
            catch (Exception ex)
            {
                LogMessage.Log(ex.Message);
            }

        }

    }
}
