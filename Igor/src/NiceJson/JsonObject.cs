/*
 * Maps string keys to JSON nodes with dictionary-style members and writes them as JSON object
 * text. Keys are passed through EscapeString and quoted, and null values are written as
 * STRING_LITERAL_NULL.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace NiceJson
{
	public class JsonObject : JsonNode, IEnumerable
	{
		private Dictionary<string, JsonNode> m_dictionary = new Dictionary<string, JsonNode>();

		// constructors //
					
		public JsonObject()
		{
		}
		
		// read-only //
		
		public Dictionary<string, JsonNode>.KeyCollection Keys
		{
			get { return m_dictionary.Keys; }
		}
		
		public Dictionary<string, JsonNode>.ValueCollection Values
		{
			get { return m_dictionary.Values; }
		}

		// indexers //
		
		public JsonNode this[string key]
		{
			get { return m_dictionary[key]; }
			// Reading a missing key throws. Setting adds or replaces a key, while Add throws on a
			// duplicate key.
			set { m_dictionary[key] = value; }
		}
		
		// methods //

		public void Add(string key, JsonNode value)
		{
			m_dictionary.Add(key, value);
		}
		
		public bool Remove(string key)
		{
			return m_dictionary.Remove(key);
		}
		
		public bool ContainsKey(string key)
		{
			return m_dictionary.ContainsKey(key);
		}

		public bool ContainsValue(JsonNode value)
		{
			return m_dictionary.ContainsValue(value);
		}

		public void Clear()
		{
			m_dictionary.Clear();
		}
		
		public int Count
		{
			get { return m_dictionary.Count; }
		}
		
		public IEnumerator GetEnumerator()
		{	
			// Yields KeyValuePair<string, JsonNode> items as plain objects, so a foreach over them
			// must cast.
			foreach (KeyValuePair<string, JsonNode> jsonKeyValue in m_dictionary)
				yield return jsonKeyValue;
		}
		
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public override string ToJsonString()
		{
			if (m_dictionary == null) return STRING_LITERAL_NULL;
			
			string json = String.Empty;
			json += '{';
			// Members come out in the dictionary's enumeration order, which is not guaranteed to
			// match insertion order.
			foreach (string key in m_dictionary.Keys)
			{
				json += '"' + EscapeString(key) + '"' + ':';
				if (m_dictionary[key] != null)
					json += m_dictionary[key].ToJsonString();
				else
					json += STRING_LITERAL_NULL;
				json += ',';
			}
			// The comma after the last member is removed. An empty object keeps "{" and ends as
			// "{}".
			if (json[json.Length - 1] == ',')
				json = json.Substring(0, json.Length - 1);
			json += '}';
			return json;	
	    }
	}
}
