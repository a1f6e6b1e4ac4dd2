/*
 * Holds the state of the group page and sends it to the group service. The page writes
 * ClassMembers, Group, ClassId and MemberIds, and reads the column and row counts computed from
 * screen width and member count. SaveCommand builds a Group from these values and posts it,
 * popping the page only when the service replies true.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BrireRel.Model;
using Newtonsoft.Json;
using Xamarin.Forms;
using System.Linq;
using System.Diagnostics;
using Autofac;
using BrireRel.Repository.Abstract;
using BrireRel.Network;
using System.Net;
using System.Net.Http;
using BrireRel.Helpers;

namespace BrireRel.ViewModels
{
	public class MyClassGroupViewModel : ViewModelBase
	{
		readonly IGroupService _service;
		readonly INavigation _navigation;

		public static string GroupNamePropertyName = "GroupName";
		string _group_name;
		public string GroupName
		{
			get { return _group_name; }
			set 
			{
				if (string.Equals(_group_name, value))
					return;
				_group_name = value;
				OnPropertyChanged ("GroupName");
			}
		}

		UserDetail[] _class_members;
		public UserDetail[] ClassMembers
		{
			get { return _class_members; }
			set
			{ 
				_class_members = value; 
				OnPropertyChanged("UserRowCount");
				OnPropertyChanged ("ClassMembers");
			}
		}

		Group _group;
		public Group Group
		{
			get { return _group; }
			set 
			{
				if (_group == value)
					return;
				_group = value; 
				OnPropertyChanged ("Group");
			}
		}

		string _class_id;
		public string ClassId
		{
			get { return _class_id; }
			set 
			{
				if (String.Equals (_class_id, value))
					return;
				_class_id = value; 
				OnPropertyChanged ("ClassId");
			}
		}

		List<int> _member_ids;
		public List<int> MemberIds
		{
			get { return _member_ids; }
			set 
			{
				if (_member_ids == value)
					return;
				_member_ids = value; 
				OnPropertyChanged ("MemberIds");
			}
		}

		public int UserColumnCount
		{
			// Fits as many icon-plus-padding cells as the width allows, rounded down; for example
			// 360 / (60 + 10) = 5.14 gives 5. The setter stores nothing and only raises change
			// notices.
			get{ return (int)Math.Floor((double)Utility.ScreenWidth / (ConstantValue.USER_ICON_HEIGHT + ConstantValue.PADDING_VALUE)); }
			set 
			{ 
				if (UserColumnCount == value)
					return;
				OnPropertyChanged("UserRowCount");
				OnPropertyChanged("UserColumnCount");
			}
		}

		public int UserRowCount
		{
			// Rounds up so a partial last row still counts; 7 members over 3 columns gives 3.
			// Reading it throws while ClassMembers is null.
			get{ return (int)Math.Ceiling((double)ClassMembers.Length / UserColumnCount);}
			set 
			{ 
				if (UserRowCount == value)
					return;
				OnPropertyChanged("UserRowCount");
			}
		}

		Command saveCommand = null;
		public Command SaveCommand 
		{
			get
			{
				// Created once on first read; any exception from the save is caught and dropped,
				// so nothing reaches the page.
				return saveCommand ?? (saveCommand = new Command (async () => {
					try{
						await ExecutePostGroupInfoCommand (); } 
					catch (Exception) 
					{
					}
				}));
			}
		}

		/// <summary>
		/// int.Parse throws on a null or non-numeric ClassId, and SaveCommand drops that exception.
		/// The request holds the same MemberIds list object, not a copy.
		/// </summary>
		public async Task ExecutePostGroupInfoCommand ()
		{
			// The group id is the one held in Group, from the existing group or a new Group.
			Group group = new Group {
				ClassId = int.Parse (ClassId),
				MemberIds = MemberIds,
				GroupName = GroupName,
				GroupId = this.Group.GroupId
			};
			Debug.WriteLine ("The request is " + JsonConvert.SerializeObject (group));
			var response = await CallAsync (() => _service.PostGroupInfo (group));
			// Only a reply of true counts as saved and leaves the page; an error was shown by
			// CallAsync, a false reply shows a server error.
			if (response == null)
				return;
			if (response.Value)
				await _navigation.PopAsync ();
			else
				await DisplayServerError ();
		}

		public static string SaveCommandPropertyName = "SaveCommand";


		public MyClassGroupViewModel (INavigation navigation)
			: base()
		{
			using (AppContainer.Container.BeginLifetimeScope())
			{
				_service = AppContainer.Container.Resolve<IGroupService>();
			}
			_navigation = navigation;

			// The empty list and Group let the page call AddRange and read Group.GroupId without
			// null checks.
			MemberIds = new List<int>();
			Group = new Model.Group ();
		}
	}
}
