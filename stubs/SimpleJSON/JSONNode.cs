// Stand-in for SimpleJSON (JSONNode): parsing hands on to the Newtonsoft.Json package.
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
	public class JSONNode
	{
		private readonly JToken m_token;

		private JSONNode(JToken token)
		{
			m_token = token;
		}

		public static JSONNode Parse(string aJSON)
		{
			return new JSONNode(JToken.Parse(aJSON));
		}

		public override string ToString()
		{
			return m_token.ToString(Newtonsoft.Json.Formatting.None);
		}
	}
}
