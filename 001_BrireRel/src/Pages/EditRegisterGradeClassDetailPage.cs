/*
 * Page that only sets up the base navigation bar with an empty title.
 */
using Xamarin.Forms;
using BrireRel.Helpers;
using Autofac;

namespace BrireRel.Pages
{
    public class EditRegisterGradeClassDetailPage : BaseContentPage
    {
        public EditRegisterGradeClassDetailPage ()
        {
            InitializeNavbar (string.Empty);
        }
    }
}
