/*
 * Fetches image bytes through an IImageService resolved from the app container and turns each
 * failure into a null result and a message to the user.
 */
using System;
using Autofac;
using System.ComponentModel;
using Xamarin.Forms;
using BrireRel.Helpers;
using BrireRel.Repository.Abstract;
using System.Threading.Tasks;

namespace BrireRel.ViewModels
{
  public class StudentAnswerDetailViewModel : ViewModelBase
  {
    private IImageService _image_service;
    public StudentAnswerDetailViewModel(INavigation navigation)
    {
      using (var lifetime = AppContainer.Container.BeginLifetimeScope())
      {
        _image_service = AppContainer.Container.Resolve<IImageService>();
      }
    }

    public async Task<byte[]> FetchImageAsync(string url)
    {
      byte[] bytes = null;
      try
      {
        var ret = await _image_service.FetchImage(url);
        // A response that carries an Error gives null without showing a message.
        if (ret.Error == null)
        {
          bytes = ret.Value;
        }
      }
      catch (System.Net.WebException webex)
      {
        // Both network exception types show the same network error prompt. Any other exception is
        // logged and shown as a server error toast.
        await DisplayNetworkError();
      }
      catch (System.Net.Http.HttpRequestException httpex)
      {
        await DisplayNetworkError();
      }
      catch (Exception ex)
      {
        LogMessage.Log(ex.Message);
        await DisplayToast(Toasts.Forms.Plugin.Abstractions.ToastNotificationType.Error, ConstantValue.ALERT_ERROR, ConstantValue.ALERT_ERROR_SERVER);
      }

      // Null means the fetch failed; the answer page skips such images.
      return bytes;
    }

  }
}
