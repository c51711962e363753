// Stand-in for the Unity engine's WWW and WWWForm: a request goes to the game's servers, which
// the backend stand-in (stubs/Backend) answers.
using System.Collections.Generic;

namespace UnityEngine
{
	public class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> m_fields = new List<KeyValuePair<string, string>>();
		internal readonly List<KeyValuePair<string, byte[]>> m_files = new List<KeyValuePair<string, byte[]>>();

		public void AddField(string fieldName, string value) { m_fields.Add(new KeyValuePair<string, string>(fieldName, value)); }

		public void AddBinaryData(string fieldName, byte[] contents, string fileName) { m_files.Add(new KeyValuePair<string, byte[]>(fileName, contents)); }
	}

	/// <summary>The answer is there at once; a coroutine that yields the request goes on next frame.</summary>
	public class WWW : CustomYieldInstruction
	{
		string m_error;

		public WWW(string url) { text = Backend.Get(url, out m_error); }

		public WWW(string url, WWWForm form) { text = Backend.Post(url, form.m_fields, form.m_files, out m_error); }

		public string text { get; }

		public string error { get { return m_error; } }

		public bool isDone { get { return true; } }

		public float uploadProgress { get { return 1f; } }

		public override bool keepWaiting { get { return false; } }
	}
}
