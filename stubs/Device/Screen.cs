// Stands in for the phone's screen and touch: prints the page as text and turns commands into taps, typing and gestures.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace BrireRel.Droid
{
	public partial class Phone
	{
		/// <summary>Lines for views beyond Xamarin.Forms' own (null: not that view's). Checked first.</summary>
		public readonly List<Func<Element, string>> Describers = new List<Func<Element, string>>();
		/// <summary>Drawing surfaces: (view, stroke points) gives true when the view took the stroke.</summary>
		public readonly List<Func<Element, IReadOnlyList<Point>, bool>> Drawers = new List<Func<Element, IReadOnlyList<Point>, bool>>();

		sealed class Item { public Element Element; public string Line; public ListView List; public int Group, Index; }
		readonly List<Item> _items = new List<Item>();
		VisualElement _focused;

		public const string Help = "show | tap N | type N text | pick N i | toggle N | swipe N left|right|up|down | back | draw N x,y x,y ... | answer TEXT | wait MS  (N: a number from show, or a text shown on its line)";

		/// <summary>Runs one console command, then the main loop until the app is idle; returns what was printed.</summary>
		public string Run(string command)
		{
			command = (command ?? "").Trim();
			if (command.Length == 0) return "";
			var parts = command.Split(new[] { ' ' }, 2);
			string verb = parts[0], rest = parts.Length > 1 ? parts[1].Trim() : "";
			if (Closed && verb != "show") return "the app is closed" + Environment.NewLine;
			string error = null;
			switch (verb)
			{
				case "show": Print(Show().TrimEnd()); break;
				case "wait":
					if (!int.TryParse(rest, out var ms) || ms < 0) error = "wait MS";
					else Loop.Wait(TimeSpan.FromMilliseconds(ms));
					break;
				case "answer": Loop.Post(() => error = Answer(rest)); break;
				case "back": Loop.Post(Back); break;
				case "tap": case "type": case "pick": case "toggle": case "swipe": case "draw":
					if (_dialogs.Count > 0) { error = "an alert waits: answer it first (answer TEXT)"; break; }
					var args = verb == "tap" || verb == "toggle" ? new[] { rest } : rest.Split(new[] { ' ' }, 2);
					var item = Target(args[0], out error);
					string arg = args.Length > 1 ? args[1].Trim() : "";
					if (item != null) Loop.Post(() => error = Act(verb, item, arg));
					break;
				default: error = "unknown command. " + Help; break;
			}
			Loop.RunUntilIdle();
			if (error != null) Print(error);
			return TakePrinted();
		}

		/// <summary>The current page as text, its elements numbered for the commands.</summary>
		public string Show()
		{
			_items.Clear();
			var sb = new StringBuilder();
			var page = CurrentPage;
			if (page == null) return Closed ? "the app is closed" : "no page";
			sb.AppendLine(Describe(page));
			sb.Append(DialogText());
			Walk(page, 0, sb, false);
			return sb.ToString();
		}

		/// <summary>The number Show gives the first element whose line holds the text, or -1.</summary>
		public int Find(string text)
		{
			Show();
			return _items.FindIndex(i => i.Line.Contains(text)) is int n && n >= 0 ? n + 1 : -1;
		}

		Item Target(string n, out string error)
		{
			error = null;
			// The numbers are those show gives for the screen as it is now.
			if (!int.TryParse(n, out var number)) number = Find(n);
			else Show();
			if (number < 1 || number > _items.Count) { error = "no element " + n + " (show lists them)"; return null; }
			return _items[number - 1];
		}

		void Walk(Element e, int depth, StringBuilder sb, bool inRow)
		{
			if (e is VisualElement ve && !ve.IsVisible) return;
			string line = Describers.Select(d => d(e)).FirstOrDefault(l => l != null) ?? Line(e, inRow);
			bool tap = e is Button || (e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any());
			var swipes = (e as View)?.GestureRecognizers.OfType<SwipeGestureRecognizer>().Select(s => s.Direction.ToString().ToLowerInvariant()).ToList();
			if (line != null || tap || swipes?.Count > 0)
			{
				line = (line ?? e.GetType().Name) + (Covered(e) ? " (covered)" : (tap ? " *tap" : "") + (swipes?.Count > 0 ? " *swipe " + string.Join("/", swipes) : "")) + (e is VisualElement x && !x.IsEnabled ? " (disabled)" : "");
				_items.Add(new Item { Element = e, Line = line });
				sb.AppendLine($"{new string(' ', depth * 2)}[{_items.Count}] {line}");
				depth++;
			}
			if (e is ListView list)
				WalkList(list, depth, sb);
			else
				foreach (var child in e.LogicalChildren.ToList())
					Walk(child, depth, sb, inRow);
		}

		static string Line(Element e, bool inRow)
		{
			string Q(string s) => "\"" + s + "\"";
			switch (e)
			{
				case Label l when !inRow && !string.IsNullOrEmpty(l.Text ?? l.FormattedText?.ToString()): return $"{e.GetType().Name} {Q(l.Text ?? l.FormattedText?.ToString())}";
				case Entry en: return $"{e.GetType().Name} [{en.Placeholder}] {Q(en.Text)}{(en.IsPassword ? " (password)" : "")}";
				case Editor ed: return $"{e.GetType().Name} [{ed.Placeholder}] {Q(ed.Text)}";
				case Button b: return $"{e.GetType().Name} {Q(b.Text)}";
				case Picker p: return $"{e.GetType().Name} [{p.Title}] {string.Join(" | ", p.Items.Select((s, i) => i + ":" + s))} selected: {(p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : "none")}";
				case Switch s: return $"{e.GetType().Name} {(s.IsToggled ? "on" : "off")}";
				case Image i when !inRow: return $"{e.GetType().Name} {Source(i.Source)}";
				case WebView w when !inRow: return $"{e.GetType().Name} {Q(WebText(w.Source))}";
				case ActivityIndicator a when !inRow && a.IsRunning: return "ActivityIndicator running";
				case ListView lv: return $"{e.GetType().Name}";
				default: return null;
			}
		}

		static string Source(ImageSource source)
		{
			switch (source)
			{
				case FileImageSource f: return f.File;
				case UriImageSource u: return u.Uri?.ToString();
				case null: return "(none)";
				default: return "(" + source.GetType().Name + ")";
			}
		}

		static string WebText(WebViewSource source)
		{
			if (source is UrlWebViewSource url) return url.Url;
			var html = (source as HtmlWebViewSource)?.Html ?? "";
			html = Regex.Replace(html, @"<(script|style)[^>]*>.*?</\1>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
			html = Regex.Replace(html, @"<img[^>]*src=""([^""]*)""[^>]*>", " (image $1) ", RegexOptions.IgnoreCase);
			html = System.Net.WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", " "));
			return Regex.Replace(html, @"\s+", " ").Trim();
		}

		/// <summary>A list's rows as the platform makes them: a cell from the template for each item, its texts on one line.</summary>
		void WalkList(ListView list, int depth, StringBuilder sb)
		{
			if (list.HeaderElement != null) Walk(list.HeaderElement, depth, sb, false);
			var templated = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
			bool tappable = typeof(ListView).GetField("ItemTapped", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(list) != null
				|| typeof(ListView).GetField("ItemSelected", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(list) != null;
			if (list.IsGroupingEnabled)
				for (int g = 0; g < templated.Count; g++)
				{
					sb.AppendLine($"{new string(' ', depth * 2)}group: {string.Join(" | ", Texts(templated[g]))}");
					var group = templated.GetGroup(g);
					for (int i = 0; i < group.Count; i++)
						Row(list, group[i], g, i, tappable, depth, sb);
				}
			else
				for (int i = 0; i < templated.Count; i++)
					Row(list, templated[i], -1, i, tappable, depth, sb);
			if (list.FooterElement != null) Walk(list.FooterElement, depth, sb, false);
		}

		void Row(ListView list, Cell cell, int group, int index, bool tappable, int depth, StringBuilder sb)
		{
			tappable |= typeof(Cell).GetField("Tapped", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(cell) != null;
			var line = $"row {index}: {string.Join(" | ", Texts(cell))}{(Covered(list) ? " (covered)" : tappable ? " *tap" : "")}";
			_items.Add(new Item { Element = cell, Line = line, List = list, Group = group, Index = index });
			sb.AppendLine($"{new string(' ', depth * 2)}[{_items.Count}] {line}");
			foreach (var child in cell.LogicalChildren)
				Walk(child, depth + 1, sb, true);
		}

		static IEnumerable<string> Texts(Cell cell)
		{
			switch (cell)
			{
				case TextCell t: return new[] { t.Text, t.Detail }.Where(s => !string.IsNullOrEmpty(s));
				case SwitchCell s: return new[] { s.Text, s.On ? "on" : "off" };
				case EntryCell en: return new[] { en.Label, en.Text };
				case ViewCell v when v.View != null: return Texts(v.View);
				default: return Enumerable.Empty<string>();
			}
		}

		static IEnumerable<string> Texts(Element e)
		{
			if (e is VisualElement ve && !ve.IsVisible) yield break;
			switch (e)
			{
				case Label l: yield return l.Text ?? l.FormattedText?.ToString(); break;
				case Button b: yield return b.Text; break;
				case Entry en: yield return en.Text; break;
				case Image i: yield return "image " + Source(i.Source); break;
				case WebView w: yield return WebText(w.Source); break;
			}
			foreach (var child in e.LogicalChildren)
				foreach (var t in Texts(child))
					if (!string.IsNullOrEmpty(t)) yield return t;
		}

		string Act(string verb, Item item, string arg)
		{
			var e = item.Element;
			if (Covered(e)) return "it is covered: touches don't reach it";
			switch (verb)
			{
				case "tap": return Tap(item);
				case "type":
					// The whole text is replaced in one change, whereas typing on a phone edits at
					// the cursor one key at a time and raises TextChanged for each key.
					if (e is Entry entry) { Focus(entry); entry.SetValueFromRenderer(Entry.TextProperty, arg); return null; }
					if (e is Editor editor) { Focus(editor); editor.SetValueFromRenderer(Editor.TextProperty, arg); return null; }
					return "type goes into an entry or editor";
				case "pick":
					if (!(e is Picker picker)) return "pick goes to a picker";
					if (!int.TryParse(arg, out var index) || index < 0 || index >= picker.Items.Count) return "pick N i: i from 0 to " + (picker.Items.Count - 1);
					Focus(picker);
					// The index is set directly, with no list dialog shown as a phone's picker
					// shows one; focus is given just before and taken back just after.
					picker.SetValueFromRenderer(Picker.SelectedIndexProperty, index);
					Focus(null);
					return null;
				case "toggle":
					if (!(e is Switch sw)) return "toggle goes to a switch";
					sw.SetValueFromRenderer(Switch.IsToggledProperty, !sw.IsToggled);
					return null;
				case "swipe":
					if (!Enum.TryParse<SwipeDirection>(arg, true, out var direction)) return "swipe N left|right|up|down";
					for (; e != null; e = e.Parent)
						if (e is View swiped && swiped.GestureRecognizers.OfType<SwipeGestureRecognizer>().FirstOrDefault(s => s.Direction.HasFlag(direction)) is SwipeGestureRecognizer swipe)
						{
							swipe.SendSwiped(swiped, direction);
							return null;
						}
						else if (e is ListView scrolled && direction == SwipeDirection.Up)
						{
							// The finger scrolls the list to its end: its last row comes on the screen.
							var rows = ((ITemplatedItemsView<Cell>)scrolled).TemplatedItems;
							var last = scrolled.IsGroupingEnabled && rows.Count > 0 ? rows.GetGroup(rows.Count - 1) : rows;
							// Only the last row gets ItemAppearing, whereas a real scroll raises
							// it for each row that comes into view on the way down.
							if (last.Count > 0) scrolled.SendCellAppearing(last[last.Count - 1]);
							return null;
						}
					return "nothing there takes a swipe";
				case "draw":
					var points = new List<Point>();
					foreach (var p in arg.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
					{
						var xy = p.Split(',');
						if (xy.Length != 2 || !double.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var x) || !double.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var y))
							return "draw N x,y x,y ...";
						points.Add(new Point(x, y));
					}
					for (; e != null; e = e.Parent)
						if (Drawers.Any(d => d(e, points))) return null;
					return "nothing there takes drawing";
			}
			return null;
		}

		/// <summary>A finger on the element: the nearest of it and its parents that handles a tap gets it, as a touch goes on a phone.</summary>
		string Tap(Item item)
		{
			for (var e = item.Element; e != null; e = e.Parent)
			{
				if (e is Cell cell)
				{
					var row = _items.FirstOrDefault(i => i.List != null && i.Element == cell);
					if (row == null || !row.List.IsEnabled) return "nothing to tap there";
					if (row.Group >= 0) row.List.NotifyRowTapped(row.Group, row.Index, cell);
					else row.List.NotifyRowTapped(row.Index, cell);
					return null;
				}
				if (e is Button button)
				{
					if (!button.IsEnabled) return "the button is disabled";
					var controller = (IButtonController)button;
					controller.SendPressed();
					controller.SendReleased();
					controller.SendClicked();
					return null;
				}
				if (e is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
				{
					if (!view.IsEnabled) return "it is disabled";
					foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
						tap.SendTapped(view);
					return null;
				}
				if (e is Entry || e is Editor) { Focus((VisualElement)e); return null; }
				if (e is Page) break;
			}
			return "nothing to tap there";
		}

		/// <summary>Under an input-transparent view (e.g. content under a popup) touches don't reach it.</summary>
		static bool Covered(Element e)
		{
			for (; e != null; e = e.Parent)
				if (e is VisualElement v && v.InputTransparent) return true;
			return false;
		}

		void Focus(VisualElement element)
		{
			if (_focused == element) return;
			_focused?.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
			_focused = element;
			element?.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
		}

		/// <summary>The hardware back button: a dialog is cancelled, else the page is asked, else the modal page is popped or the app is left.</summary>
		void Back()
		{
			if (CancelDialog() || App?.MainPage == null) return;
			var modal = App.MainPage.Navigation.ModalStack.LastOrDefault();
			if (modal != null)
			{
				if (!modal.SendBackButtonPressed()) App.MainPage.Navigation.PopModalAsync();
			}
			else if (!App.MainPage.SendBackButtonPressed())
				Close();
		}
	}
}
