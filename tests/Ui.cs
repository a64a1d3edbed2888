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
			int idle = 0;
			string stuck = null;
			Exception failure = null;
			timer.Tick += delegate
			{
				if (Application.OpenForms.Count == 0)
					return;
				Form top = Application.OpenForms[Application.OpenForms.Count - 1];
				if (queue.Count == 0 || top == last || !top.Visible || top.GetType().Name != (string)queue.Peek())
				{
					// A dialog no step expects is closed after a while, so a test fails instead of
					// hanging.
					if (top.Visible && top != last && ++idle > 60)
					{
						stuck = top.GetType().Name + " " + top.Text;
						top.Close();
					}
					return;
				}
				idle = 0;
				last = top;
				queue.Dequeue();
				// Run outside the tick, so a dialog the step opens is driven by later ticks.
				Action<Form> step = (Action<Form>)queue.Dequeue();
				top.BeginInvoke((Action)delegate
				{
					try
					{
						step(top);
					}
					catch (Exception e)
					{
						failure = e;
						top.Close();
					}
				});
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
			if (failure != null)
				throw new Exception("A dialog step failed", failure);
			Assert.True(stuck == null, stuck);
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
