/*
 * TestStringReader walks a string one character at a time, returning -1 past the end. It can keep
 * a rolling hash of the characters Read between StartChecksum and EndChecksum. JsonDic is a
 * string-keyed dictionary of parsed JSON values whose typed getters return a default for a missing
 * key. It can be serialized with Json to a file, optionally encrypted with AesKey, and loaded back
 * from a file or a WWW request. Write and load errors inside the try blocks are logged rather than
 * thrown, and loads return null or leave the result empty.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;

namespace TelteLor.MiniJSON {
	public class TestStringReader
	{
		private int position;
		private int length;
		private string data;
		
		public TestStringReader(string d) 
		{ 
			data = d; 
			position = 0;
			length = data.Length;
			calc_checksum = false;
		}

		/// <summary>
		/// Returns the next character without advancing or touching the checksum.
		/// </summary>
		public int Peek()
		{
			if (position >= length)
				return -1;
			
			return data[position];
		}

		public int Read()
		{
			if (position >= length)
				return -1;

			int c = data[position];

			position++;

			if (calc_checksum) {
				// Computes checksum * 31 + c with int wraparound; reading "ab" from 0 gives 97,
				// then 97 * 31 + 98 = 3105.
				checksum = ((checksum << 5) - checksum) +  c;
			}
			
			return c;	
		}
		
		/// <summary>
		/// Moving Position back does not undo characters already added to the checksum.
		/// </summary>
		public int Position {get{return position;} set{position=value;}}

		int checksum;
		bool calc_checksum;
		
		public int Checksum
		{
			get{return checksum;}
		}
		public void StartChecksum()
		{
			calc_checksum = true;
			checksum = 0;
		}
		
		public int EndChecksum()
		{
			calc_checksum = false;
			return checksum;
		}

	}
	
	public class JsonDic: Dictionary<string, object>
	{
		
		
		public JsonDic()
		{
			
		}
		
		
		
		public string GetString(string key)
		{
			object o;
			if(TryGetValue(key, out o))
			{
				return (string)o;
			}
			return null;
		}
		
		/// <summary>
		/// Numbers are expected as boxed doubles and are truncated, so 3.9 gives 3. Any other
		/// stored type throws InvalidCastException, and a missing key gives 0, the same as a stored
		/// 0.
		/// </summary>
		public int GetInt(string key)
		{
			object o;
			if(TryGetValue(key, out o))
			{
				return (int)(double)o;
			}
			return 0;
		}
		
		public long GetLong(string key)
		{
			object o;
			if(TryGetValue(key, out o))
			{
				return (long)(double)o;
			}
			return 0;
		}
		
		public double GetDouble(string key)
		{
			object o;
			if(TryGetValue(key, out o))
			{
				return (double)o;
			}
			return 0;
		}
		
		public bool GetBool(string key)
		{
			object o;
			if(TryGetValue(key, out o))
			{
				return (bool)o;
			}
			return false;
		}
		
		/// <summary>
		/// A missing key yields the current UTC time, not an error.
		/// </summary>
		public System.DateTime GetDateTime(string key)
		{
			string d = GetString(key);
			if(d==null)
			{
				return System.DateTime.UtcNow;
			}
			return Util.FastParseDateTime(d);
		}
		
		/// <summary>
		/// Uses as, so a value of another type gives null rather than an exception.
		/// </summary>
		public JsonDic GetDic(string key)
		{
			object o;
			if(TryGetValue(key, out o))
			{
				return o as JsonDic;
			}
			return null;
		}
		
		public List<object> GetArray(string key)
		{
			object o;
			if(TryGetValue(key, out o))
			{
				return o as List<object>;
			}
			return null;
		}
		
		/// <summary>
		/// Add throws on a key already present, so the target should normally be empty first.
		/// </summary>
		public void CopyFrom(JsonDic from)
		{
			foreach(KeyValuePair<string, object> pair in from)
			{
				Add(pair.Key, pair.Value);
			}
		}
		
		public string ConvertToString()
		{
			return Json.Serialize(this);
		}
		
		
		public void WriteToFile(string path)
		{
			string txt = ConvertToString();
			
			try{
				File.WriteAllText(path, txt);  
				if(Debug.isDebugBuild)
				{
					Debug.Log("write to file : "+path);
				}
			}
			catch(Exception e)
			{ 
				Debug.LogError("file write error : "+path);
				Debug.LogError(e.Message);
			}
		}
		
		/// <summary>
		/// Serialization and encryption run outside the try, so their exceptions reach the caller;
		/// only the file write is caught.
		/// </summary>
		public void WriteToFile(string path, string key)
		{
			string txt = ConvertToString();
			
			string em = AesKey.Encrypt(txt,key);
			try{
				File.WriteAllText(path, em);  
				
				if(Debug.isDebugBuild)
				{
					Debug.Log("write to file : "+path);
				}
			}
			catch(Exception e)
			{ 
				Debug.LogError("file write error : "+path);
				Debug.LogError(e.Message);
			}
		}
		
		//Static method
		public static JsonDic ReadFromFile(string path, string key)
		{
			
			// A missing file logs a warning, while decryption, parse or cast failures log an
			// error; either way null is returned.
			JsonDic dic = null;
			try
			{
				string data = File.ReadAllText(path);
				string json = AesKey.Decrypt(data,key);
				dic = (JsonDic)Json.Deserialize(json);
				if(Debug.isDebugBuild)
				{
					Debug.Log("read from file : "+path);
				}
			}
			catch(FileNotFoundException e)
			{
				Debug.LogWarning(e.Message);
				
			}
			catch(Exception e)
			{ 
				Debug.LogError("file read error : "+path);
				Debug.LogError(e.Message);
			}
			return dic;
		}
		
		/// <summary>
		/// Unencrypted counterpart: any failure, including a missing file, is logged as an error
		/// and gives null.
		/// </summary>
		public static JsonDic ReadFromFile(string path)
		{
			JsonDic dic = null;
			try
			{
				string data = File.ReadAllText(path);
				dic = (JsonDic)Json.Deserialize(data);
			}
			catch(Exception e)
			{ 
				Debug.LogError(e);
			}
			return dic;
		}
		
		/// <summary>
		/// Coroutine that fills the caller's result, since an iterator can't return a value. The
		/// result is cleared first, so it stays empty after a request or parse error; read it only
		/// after the coroutine finishes.
		/// </summary>
		public static System.Collections.IEnumerator ReadFromFile_WWW(string path, JsonDic result)
		{
			result.Clear();
			
			WWW web = new WWW (path);
			yield return web;
			
			if(web.error!=null)
			{
				Debug.LogError(web.error+":"+path);
			}
			else
			{
				try
				{
					
					string txt = web.text;
					
					JsonDic b = (JsonDic)Json.Deserialize(txt);
					result.CopyFrom(b);
				}
				catch(Exception e)
				{ 
					Debug.LogError(e+":"+path);
					
				}
				
			}
		}
		
	}
	
}
