/*
 * Holds an ordered list of JSON nodes behind list-style members and writes it as JSON array text.
 * Null entries are allowed and are written as STRING_LITERAL_NULL.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace NiceJson
{
	public class JsonArray : JsonNode, IEnumerable<JsonNode>
	{
		private List<JsonNode> m_list = new List<JsonNode>();
		
		// constructors //
					
		public JsonArray()
		{
		}
		
		// properties //
		
		public int Count
		{
			get { return m_list.Count; }
		}

		// indexers //
		
		public JsonNode this[int index]
		{
			get { return m_list[index]; }
			set { m_list[index] = value; }
		}
				
		// methods //

		public IEnumerator<JsonNode> GetEnumerator()
		{	
			// The iterator reads m_list live, so changing the array during a foreach makes the
			// List throw on the next step.
			foreach (JsonNode data in m_list)
				yield return data;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public void Add(JsonNode item)
		{
			m_list.Add(item);
		}

		public void AddRange(IEnumerable<JsonNode> collection)
		{
			m_list.AddRange(collection);
		}

		public void Insert(int index, JsonNode item)
		{
			m_list.Insert(index, item);
		}
		
		public void InsertRange(int index, IEnumerable<JsonNode> collection)
		{
			m_list.InsertRange(index, collection);
		}

		public void RemoveAt(int index)
		{
			m_list.RemoveAt(index);
		}
		
		public bool Remove(JsonNode item)
		{
			return m_list.Remove(item);
		}
		
		public void Clear()
		{
			m_list.Clear();
		}

		public override string ToJsonString()
		{
			if (m_list == null) return STRING_LITERAL_NULL;
			
			string json = String.Empty;
			json += '[';
			foreach (JsonNode node in m_list)
			{
				if (node != null)
					json += node.ToJsonString();
				else
					json += STRING_LITERAL_NULL;
				json += ',';
			}
			// Each element is followed by a comma, and the last one is cut off afterwards. Two
			// elements A and B build "[A,B," and become "[A,B]", while an empty list keeps "[" and
			// ends as "[]".
			if (json[json.Length - 1] == ',')
				json = json.Substring(0, json.Length - 1);
			json += ']';
			return json;
		}
	}
}
