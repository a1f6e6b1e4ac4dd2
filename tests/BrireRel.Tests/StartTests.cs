/*
 * With nothing stored, the app keeps home as the navigation root and shows the login page over it.
 */
using BrireRel.Pages;
using Xamarin.Forms;
using Xunit;

namespace BrireRel.Tests;

public class StartTests : AppTest
{
    [Fact]
    public void WithNoStoredSessionTheLoginPageShowsOverHome()
    {
        StartApp();
        var root = ((NavigationPage)Phone.App.MainPage).RootPage;
        Assert.IsType<HomePage>(root);
        Assert.StartsWith("LoginPage", Phone.Show());
    }
}
