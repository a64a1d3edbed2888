using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace C1.Data.Tests
{
	/// <summary>
	/// Drives modal dialogs: each step runs on the next form of its type that comes to the top
	/// while the action that opens them runs.
	/// </summary>
	internal static class Ui
	{
		internal static void Drive(Action show, params object[] steps)
		{
			Queue queue = new Queue(steps);
			Timer timer = new Timer();
			timer.Interval = 50;
			Form last = null;
			timer.Tick += delegate
			{
				if (queue.Count == 0 || Application.OpenForms.Count == 0)
					return;
				Form top = Application.OpenForms[Application.OpenForms.Count - 1];
				string type = (string)queue.Peek();
				if (top == last || !top.Visible || top.GetType().Name != type)
					return;
				last = top;
				queue.Dequeue();
				((Action<Form>)queue.Dequeue())(top);
			};
			timer.Start();
			try
			{
				show();
			}
			finally
			{
				timer.Stop();
			}
			Assert.Empty(queue);
		}

		internal static T Get<T>(object owner, string name)
		{
			return (T)owner.GetType().GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
		}

		internal static void Click(Form form, string button)
		{
			Get<Button>(form, button).PerformClick();
		}

		/// <summary>
		/// Answers a message box with the button whose text names the answer; returns its text.
		/// </summary>
		internal static Action<Form> Answer(string answer, ArrayList texts)
		{
			return delegate (Form box)
			{
				texts.Add(Text(box));
				FieldInfo f = box.GetType().GetField("buttons", BindingFlags.NonPublic | BindingFlags.Instance);
				IEnumerable buttons = f == null ? (IEnumerable)box.Controls : (IEnumerable)f.GetValue(box);
				foreach (Control c in buttons)
					if (c is Button && c.Text.Replace("&", "") == answer)
					{
						((Button)c).PerformClick();
						return;
					}
				box.Close();
			};
		}

		private static string Text(Control control)
		{
			string text = control is Form ? "" : control.Text;
			foreach (Control c in control.Controls)
				text += Text(c);
			FieldInfo f = control.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
			return f == null ? text : text + f.GetValue(control);
		}

		internal static DesignSurface Surface(out IDesignerHost host)
		{
			DesignSurface surface = new DesignSurface(typeof(Form));
			host = (IDesignerHost)surface.GetService(typeof(IDesignerHost));
			return surface;
		}
	}
}
