using System.Text;

namespace NiceJson
{
	/// <summary>
	/// Base of the JSON values; each writes itself as JSON text.
	/// </summary>
	public abstract class JsonNode
	{
		protected const string STRING_LITERAL_NULL = "null";

		public abstract string ToJsonString();

		/// <summary>
		/// Escapes quotes, backslashes and control characters for use inside a JSON string.
		/// </summary>
		protected static string EscapeString(string text)
		{
			var sb = new StringBuilder();
			foreach (char c in text)
			{
				switch (c)
				{
					case '"': sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\b': sb.Append("\\b"); break;
					case '\f': sb.Append("\\f"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					default:
						if (c < ' ')
							sb.Append("\\u").Append(((int)c).ToString("x4"));
						else
							sb.Append(c);
						break;
				}
			}
			return sb.ToString();
		}
	}
}
