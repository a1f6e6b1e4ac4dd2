/*
 * Holds a view's message list and its selection, loading messages from an IMessageService resolved
 * at construction and marking the selected message as read. LoadMessages replaces Messages with
 * the fetched list sorted newest first. UpdateMessageStatus needs Messages filled and
 * SelectedMessageID set; it flips the local item to Read, tells the server, and on success
 * broadcasts a refresh through MessagingCenter. Both methods turn network failures, API errors and
 * other exceptions into toasts instead of letting them escape.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http;
using Autofac;
using Xamarin.Forms;
using BrireRel.Network;
using BrireRel.Helpers;
using BrireRel.Model;
using BrireRel.Repository.Abstract;

namespace BrireRel.ViewModels
{
	public class MessageViewModel : ViewModelBase
	{
        /// <summary>
        /// Used as the change-notice name raised by the Messages setter, so listeners can match on
        /// it.
        /// </summary>
        public static string MessagesPropertyName = "Messages";

        private IMessageService _service;

        public MessageViewModel()
		{
            // The service is resolved from the root container, not from the scope, so disposing
            // the scope at the end of the using block does not dispose the service.
            using (var scope = AppContainer.Container.BeginLifetimeScope())
            {
                _service = AppContainer.Container.Resolve<IMessageService>();
            }
        }

        /// <summary>
        /// the list of messages 
        /// </summary>
        private ObservableCollection<Message> messages;
        public ObservableCollection<Message> Messages
        {
            get { return messages; }
            set
            {
                // Assigning the same collection instance raises no change notice.
                if (messages == value)
                {
                    return;
                }
                messages = value;
                OnPropertyChanged(MessagesPropertyName);
            }
        }

        /// <summary>
        /// the message id of selected message
        /// </summary>
        private string selectedMessageID;
        public string SelectedMessageID
        {
            get { return selectedMessageID; }
            set
            {
                // The comparison is ordinal, so an identical id is ignored, while a difference
                // only in case counts as a change.
                if (String.Equals(selectedMessageID, value, StringComparison.Ordinal))
                {
                    return;
                }
                selectedMessageID = value;
                OnPropertyChanged("SelectedMessageID");
            }
        }

        public async Task LoadMessages()
        {
            try
            {
                var response = await _service.GetMessages(string.Empty, string.Empty);
                var result = response.Value;
                
                if (response.Error == null)
                {
                    // Value is read only when Error is null. The whole collection is replaced,
                    // newest CreatedOn first, so bound lists rebind through the Messages notice.
                    this.Messages = new ObservableCollection<Message>(result.OrderByDescending(m => m.CreatedOn));
                }
                else
                {
                    // On an API error, Messages keeps its previous collection.
                    await DisplayApiExceptionToast(response.Error.Errors);
                }

            }
            catch (WebException webEx)
            {
                // The specific network catches sit before the general one. The general catch takes
                // every other exception, shows a server error toast and logs the exception
                // message.
                await DisplayNetworkError();
            }
            catch (HttpRequestException httpEx)
            {
                await DisplayNetworkError();
            }
            catch (Exception ex)
            {
                await DisplayToast(Toasts.Forms.Plugin.Abstractions.ToastNotificationType.Error, ConstantValue.ALERT_ERROR, ConstantValue.ALERT_ERROR_SERVER);
                LogMessage.Log(ex.Message);
            }
        }

        public async Task UpdateMessageStatus()
        {
            try
            {
                //check selectedmessageid is not empty
                if (!String.IsNullOrEmpty(this.SelectedMessageID))
                {
                    //update messages source
                    foreach (var message in this.Messages)
                    {
                        // Ids are compared as text, so SelectedMessageID must equal Id.ToString()
                        // exactly; only the first match is changed before the loop stops.
                        if (message.Id.ToString() == this.SelectedMessageID)
                        {
                            // Status is stored as the enum name text, the same form that
                            // MessageValueConverter compares against to pick the icon.
                            message.Status = EnumMessageStatus.Read.ToString();
                            break;
                        }
                    }

                    // The local item is already Read before this call and stays Read if the call
                    // fails. A non-numeric id makes int.Parse throw, which lands in the general
                    // catch.
                    var response = await _service.UpdateMessage(int.Parse(SelectedMessageID), EnumMessageStatus.Read.ToString());
                    if (response.Error == null)
                    {
                        //notify messages list to updated
                        MessagingCenter.Send<MessageViewModel, string>(this, ConstantValue.MSG_REFRESH_MESSAGE, string.Empty);
                    }
                    else
                    {
                        await DisplayApiExceptionToast(response.Error.Errors);
                    }
                }
            }
            catch (WebException webEx)
            {
                await DisplayNetworkError();
            }
            catch (HttpRequestException httpEx)
            {
                await DisplayNetworkError();
            }
            catch (Exception ex)
            {
                await DisplayToast(Toasts.Forms.Plugin.Abstractions.ToastNotificationType.Error, ConstantValue.ALERT_ERROR, ConstantValue.ALERT_ERROR_SERVER);
                LogMessage.Log(ex.Message);
            }
        }
    }
}
