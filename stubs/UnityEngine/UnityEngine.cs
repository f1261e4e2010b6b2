// Stand-in for the Unity engine: only the members that the project calls. The host (the example or a
// test) creates the objects, calls Awake, Start, Update and OnGUI, and sets Time each frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class GameObject
	{
		readonly List<MonoBehaviour> components = new List<MonoBehaviour>();

		public T AddComponent<T>() where T : MonoBehaviour, new()
		{
			T component = new T();
			component.gameObject = this;
			components.Add(component);
			return component;
		}

		public T GetComponent<T>() where T : MonoBehaviour
		{
			return (T)components.Find(x => x is T);
		}
	}

	public class MonoBehaviour
	{
		public GameObject gameObject;

		public T GetComponent<T>() where T : MonoBehaviour
		{
			return gameObject.GetComponent<T>();
		}
	}

	public struct Vector3
	{
		public float x, y, z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}
	}

	public static class Application
	{
		public static string persistentDataPath = Directory.GetCurrentDirectory();
	}

	public static class Time
	{
		public static float realtimeSinceStartup;
		public static float deltaTime;
	}

	public static class Mathf
	{
		public static int Max(int a, int b)
		{
			return Math.Max(a, b);
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void LogError(object message)
		{
			Console.WriteLine("Error: " + message);
		}
	}

	public class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value)
		{
			fields.Add(new KeyValuePair<string, string>(fieldName, value));
		}
	}

	/// <summary>
	/// POSTs the form at once; error is null on a 2xx answer, else the reason.
	/// </summary>
	public class WWW
	{
		static readonly HttpClient client = new HttpClient();
		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		readonly Task request;

		public WWW(string url, WWWForm form)
		{
			request = Send(url, form);
		}

		public bool isDone { get { return request.IsCompleted; } }
		public string error { get; private set; }
		public byte[] bytes { get; private set; }

		/// <summary>
		/// Aborts the request if it is still running.
		/// </summary>
		public void Dispose()
		{
			cancel.Cancel();
		}

		async Task Send(string url, WWWForm form)
		{
			try
			{
				HttpResponseMessage response = await client.PostAsync(url, new FormUrlEncodedContent(form.fields), cancel.Token);
				bytes = await response.Content.ReadAsByteArrayAsync(cancel.Token);
				if (!response.IsSuccessStatusCode)
				{
					error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				error = e.Message;
			}
		}
	}

	public class GUILayoutOption
	{
	}

	/// <summary>
	/// The host hands one line of input a frame: "Label: value" types the value into the field after
	/// that label, any other line clicks the button with that caption. shown holds the form as text.
	/// </summary>
	public static class GUILayout
	{
		public static string input;
		public static readonly StringBuilder shown = new StringBuilder();
		static string lastLabel;

		public static void BeginHorizontal()
		{
		}

		public static void EndHorizontal()
		{
			shown.AppendLine();
		}

		public static void Label(string text)
		{
			lastLabel = text;
			shown.Append(text).Append(' ');
		}

		public static string TextField(string text, params GUILayoutOption[] options)
		{
			if (input != null && lastLabel != null && input.StartsWith(lastLabel))
			{
				text = input.Substring(lastLabel.Length).Trim();
				input = null;
			}
			lastLabel = null;
			shown.Append('[').Append(text).Append("] ");
			return text;
		}

		public static bool Button(string text, params GUILayoutOption[] options)
		{
			shown.Append('(').Append(text).AppendLine(")");
			if (input != text)
			{
				return false;
			}
			input = null;
			return true;
		}

		public static GUILayoutOption Width(float width)
		{
			return new GUILayoutOption();
		}
	}
}
