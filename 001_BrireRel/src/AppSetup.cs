/*
 * Builds the Autofac container: CreateContainer makes a builder, lets RegisterDependencies add the
 * services and view models, then builds it. Services are mapped to their interfaces, while view
 * models are registered as their own types. With no lifetime given, Autofac's default gives a new
 * instance on each resolve. Subclasses can override RegisterDependencies to change what gets
 * registered.
 */
using Autofac;
using BrireRel.Repository.Abstract;
using BrireRel.Repository.Concrete;
using BrireRel.ViewModels;

namespace BrireRel
{
    public class AppSetup
    {
        public IContainer CreateContainer()
        {
            var cb = new ContainerBuilder();

            // Registrations have to be added before Build, since the built container is what
            // resolves them.
            RegisterDependencies(cb);

            return cb.Build();
        }

        /// <summary>
        /// Virtual so a derived setup can replace or add registrations, such as swapping a service
        /// for another implementation; calling the base method keeps these ones.
        /// </summary>
        protected virtual void RegisterDependencies(ContainerBuilder cb)
        {
            // Each service is exposed only under its interface, so resolving it by its concrete
            // type would fail, while the view models here resolve by their own type.
            cb.RegisterType<MessageService>().As<IMessageService>();
            cb.RegisterType<ExamService>().As<IExamService>();
            cb.RegisterType<HomeViewModel>();
            cb.RegisterType<RegisterService>().As<IRegisterService>();
            cb.RegisterType<RegisterViewModel>();
            cb.RegisterType<FilterService>().As<IFilterService>();
            cb.RegisterType<RegisterDetailViewModel>();
            cb.RegisterType<RegisterDetailProvinceViewModel>();
            cb.RegisterType<RegisterDetailCityViewModel>();
            cb.RegisterType<RegisterDetailAreaViewModel>();
            cb.RegisterType<RegisterDetailSchoolViewModel>();
            cb.RegisterType<RegisterDetailGradeViewModel>();
            cb.RegisterType<RegisterDetailClassViewModel>();
            cb.RegisterType<RegisterDetailSubjectViewModel>();
            cb.RegisterType<ResetPasswordViewModel>();
            cb.RegisterType<ChangeCellphoneViewModel>();
            cb.RegisterType<LoginViewModel>();
            cb.RegisterType<MessageViewModel>();
            cb.RegisterType<ImageService>().As<IImageService>();
            cb.RegisterType<SubjectViewModel>();
            cb.RegisterType<QuestionViewModel>();
            cb.RegisterType<SubjectListViewModel>();
            cb.RegisterType<IncorrectAnswerListViewModel>();
            cb.RegisterType<IncorrectAnswerDetailViewModel>();
            cb.RegisterType<LogService>().As<ILogService>();
            
            cb.RegisterType<LocationService>().As<ILocationService>();
            cb.RegisterType<CreateAnswerCardViewModel>();
            cb.RegisterType<CreateAnswerCardListViewModel>();

            cb.RegisterType<ExamListWithTypeViewModel>();
            cb.RegisterType<GroupService>().As<IGroupService>();
            // The teacher-version pages' view models (no screen of the student program reaches them).
            cb.RegisterType<AssignmentListViewModel>();
            cb.RegisterType<SetupAssignmentAnswerViewModel>();
            cb.RegisterType<PublishExamViewModel>();
            cb.RegisterType<ExamResultStatisticViewModel>();
            cb.RegisterType<StudentAnswerDetailViewModel>();
            cb.RegisterType<MyClassViewModel>();
            cb.RegisterType<MyClassDetailViewModel>();
            cb.RegisterType<MyClassGroupViewModel>();
        }
    }
}
