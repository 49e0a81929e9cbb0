/*
 * Converts between JSON text and plain object trees: objects become JsonDic, arrays become
 * List<object>, numbers become double, and strings, bools and null keep their own types.
 * Deserialize hands the text to a Parser that reads it with one character of lookahead. NextToken
 * classifies the next character, and the Parse methods recurse through ParseValue. Inside an
 * array, objects after the first look up their key strings by checksum in a pooled map, so a
 * repeated key is reused rather than decoded again. Serialize walks a tree the other way,
 * appending to one StringBuilder and escaping strings in a form ParseString reads back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
namespace TelteLor.MiniJSON {
  public static class Json {
    public static object Deserialize(string json) {
      // A null input gives null without creating a parser. Empty text still goes through Parse,
      // which finds no token and also returns null.
      if(json == null) return null;
      return Parser.Parse(json);
    }
    public static string Serialize(object obj) {
      return Serializer.Serialize(obj);
    }
    public class Parser : IDisposable {
      /// <summary>
      /// Characters skipped between tokens, matched with IndexOf.
      /// </summary>
      const string WHITE_SPACE = " \t\n\r";
      /// <summary>
      /// A bare word, such as a number or a literal, ends at any of these characters: whitespace,
      /// structural punctuation or a quote.
      /// </summary>
      const string WORD_BREAK = " \t\n\r{}[],:\"";
      /// <summary>
      /// The parse methods move this reader forward, and ParseFastDic also moves it back by setting
      /// Position. The parameterless constructor leaves it null, so it must be set before any parse
      /// method runs.
      /// </summary>
      protected TestStringReader json;
      /// <summary>
      /// These buffers are reused by every call on this parser instance, and each result is copied
      /// out with ToString before the next call clears its buffer.
      /// </summary>
      public StringBuilder sb_parse_string = new StringBuilder();
      public StringBuilder sb_parse_string_hex = new StringBuilder();
      private StringBuilder sb_nextword = new StringBuilder();
            
      /// <summary>
      /// This pool is static, so every Parser shares it. Its Pop callback clears a reused map, so
      /// each array starts with an empty one.
      /// </summary>
      static ObjCache<Dictionary<int, string>> key_map_caches=new ObjCache<Dictionary<int, string>>((Dictionary<int, string> l) => { l.Clear(); },null);

      public Parser(){
      }
      public Parser(string jsonString){
        json=new TestStringReader(jsonString);
      }
      /// <summary>
      /// Entry n is 10 to the minus n, for n from 0 to 20, and ParseNumberFast indexes it by the
      /// count of digits after the decimal point.
      /// </summary>
      public static double[] PowersOf10 = new double[]{
        1.0,
        1.0 / Mathf.Pow(10, 1),
        1.0 / Mathf.Pow(10, 2),
        1.0 / Mathf.Pow(10, 3),
        1.0 / Mathf.Pow(10, 4),
        1.0 / Mathf.Pow(10, 5),
        1.0 / Mathf.Pow(10, 6),
        1.0 / Mathf.Pow(10, 7),
        1.0 / Mathf.Pow(10, 8),
        1.0 / Mathf.Pow(10, 9),
        1.0 / Mathf.Pow(10, 10),
        1.0 / Mathf.Pow(10, 11),
        1.0 / Mathf.Pow(10, 12),
        1.0 / Mathf.Pow(10, 13),
        1.0 / Mathf.Pow(10, 14),
        1.0 / Mathf.Pow(10, 15),
        1.0 / Mathf.Pow(10, 16),
        1.0 / Mathf.Pow(10, 17),
        1.0 / Mathf.Pow(10, 18),
        1.0 / Mathf.Pow(10, 19),
        1.0 / Mathf.Pow(10, 20),
      };

      /// <summary>
      /// Parses the first value in the text; whatever follows that value is not read.
      /// </summary>
      public static object Parse(string jsonString) {
        using(var instance = new Parser(jsonString)) {
          return instance.ParseValue();
        }
      }

      public void Dispose(){
      }

      /// <summary>
      /// NextToken only peeked the opening brace, so the first Read consumes it. Each pass reads a
      /// key, expects a colon, then parses the value, while NextToken itself consumes commas and
      /// the closing brace. End of input or a missing colon returns null for the whole object,
      /// dropping entries already read. For example, {"a":1} gives key "a", then the colon is
      /// consumed, then the value 1.0.
      /// </summary>
      public virtual JsonDic ParseObject() {
        var obj = new JsonDic();
        json.Read();
        while(true) {
          string key;
          switch(NextToken) {
          case TOKEN.CURLY_CLOSE:
            return obj;
          case TOKEN.COMMA:
            continue;
          case TOKEN.NONE:
            return null;
          default:
            // Any other token is taken as the start of a key, and ParseString consumes its first
            // character as the opening quote.
            key = ParseString();
            if(key == null) return null;
            break;
          }
          // NextToken only peeks the colon, so the Read below consumes it before the value is
          // parsed.
          if(NextToken != TOKEN.COLON) return null;
          json.Read();
          obj[key] = ParseValue();
        }
      }

      /// <summary>
      /// Works like ParseObject, but stores each key's string under the checksum of its raw
      /// characters. Later objects in the same array can then reuse those strings. The map is
      /// handed out even when the object fails. A repeated key overwrites its entry, as in
      /// ParseObject.
      /// </summary>
      public virtual JsonDic ParseFastDic_First(out Dictionary<int,string> key_map) {
        var obj = new JsonDic();
        key_map=key_map_caches.Pop();
        json.Read();
        while(true) {
          
          string key;
          int crc;
          switch(NextToken) {
          case TOKEN.CURLY_CLOSE:
            return obj;
          case TOKEN.COMMA:
            continue;
          case TOKEN.NONE:
            return null;
          default:
            // The checksum covers the opening quote through the closing quote, the same span
            // SkipString covers in ParseFastDic, so equal raw keys give equal checksums. Escapes
            // are covered in their raw written form.
            json.StartChecksum();
            key = ParseString();
            crc=json.EndChecksum();
            if(key == null) return null;
            break;
          }
          if(NextToken != TOKEN.COLON) return null;
          json.Read();
          // The map entry is written only after the colon check passes.
          key_map[crc]=key;
          obj[key] = ParseValue();
        }
      }

      /// <summary>
      /// For each key it checksums the raw characters while SkipString passes over them. A hit
      /// returns the string cached by ParseFastDic_First without decoding. A miss rewinds to the
      /// saved position and decodes the key with ParseString, and such keys are not added to the
      /// map. For example, in the second object {"id":2} the checksum of "id" with its quotes
      /// matches the first object's entry, so the stored "id" string is reused.
      /// </summary>
      public virtual JsonDic ParseFastDic(Dictionary<int,string> key_map) {
        var obj = new JsonDic();
        json.Read();

        while(true) {
          // This switch has no default, so any other token, normally STRING, falls through to
          // reading a key.
          switch(NextToken) {
          case TOKEN.CURLY_CLOSE:
            return obj;
          case TOKEN.COMMA:
            continue;
          case TOKEN.NONE:
            return null;
          }
          // Saved so that a miss can rewind and read the same key again with escape decoding.
          int chrTextPos=json.Position;
          json.StartChecksum();
          SkipString();
          int crc=json.EndChecksum();
          string key;
          if(!key_map.TryGetValue(crc,out key)){
            json.Position=chrTextPos;
            key=ParseString();
            if(key == null) return null;
          }

          if(NextToken != TOKEN.COLON) return null;
          json.Read();
          obj[key] = ParseValue();
        }
      }

      /// <summary>
      /// NextToken only peeks the opening bracket, so it is consumed here. Elements are read until
      /// a closing bracket, with commas skipped, and end of input or a stray colon returns null.
      /// Object elements go through the key-map path, and every other element goes through
      /// ParseByToken; a nested array gets its own map there. For example, in [{"a":1},{"a":2}] the
      /// first object builds the map with "a" and the second reuses it.
      /// </summary>
      public virtual List<object> ParseArray() {
        var array = new List<object>();
        json.Read();
        Dictionary<int,string> key_map=null;
        var running = true;
        while(running)
        {
            var nextToken = NextToken;
            switch(nextToken)
            {
            case TOKEN.NONE:
            case TOKEN.COLON:
                return null;
            case TOKEN.COMMA:
                continue;
            case TOKEN.SQUARED_CLOSE:
                running = false;
                continue;
            default:
                if(nextToken == Parser.TOKEN.CURLY_OPEN){
                  // Only the first object builds the map, and ParseFastDic depends on it being
                  // set.
                  if(key_map==null){
                    JsonDic jdic=ParseFastDic_First(out key_map);
                    array.Add(jdic);
                  }
                  else{
                    JsonDic jdic=ParseFastDic(key_map);
                    array.Add(jdic);
                  }
                }
                else{
                  var obj = ParseByToken(nextToken);
                  array.Add(obj);
                }
                
            break; 
            }
        }
        // The map goes back to the pool only on this normal exit. It is still null when the array
        // held no objects.
        if(key_map!=null)
          key_map_caches.Push(key_map);
        return array;
      }

      /// <summary>
      /// The token is only classified here; the method it leads to consumes the value's characters.
      /// </summary>
      public virtual object ParseValue() {
        var nextToken = NextToken;
        return ParseByToken(nextToken);
      }

      /// <summary>
      /// A JSON null, an unrecognised word and a missing value all give null, so callers can't tell
      /// them apart. NextToken has already consumed the literal words.
      /// </summary>
      public virtual object ParseByToken(TOKEN token) {
        switch(token) {
        case TOKEN.STRING:
          return ParseString();
        case TOKEN.NUMBER:
          return ParseNumber();
        case TOKEN.CURLY_OPEN:
          return ParseObject();
        case TOKEN.SQUARED_OPEN:
          return ParseArray();
        case TOKEN.TRUE:
          return true;
        case TOKEN.FALSE:
          return false;
        case TOKEN.NULL:
          return null;
        default:
          return null;
        }
      }
      /// <summary>
      /// Moves past a string literal without building it. It consumes the opening quote, then
      /// characters up to and including the closing quote or the end of input. After a backslash it
      /// consumes one more character, plus four more after u, so an escaped quote does not end the
      /// string.
      /// </summary>
      public virtual int SkipString(){
        int size=0;
        json.Read();
        var running = true;
        while(running){
          if(json.Peek() == -1) {
            running = false;
            break;
          }
            


          var c = (char)json.Read();
          if(c == '"') {
            running = false;
            break;
          } else if(c == '\\') {
            if(json.Peek() == -1) {
              running = false;
              break;
            }
            c = (char)json.Read();
            if(c == 'u') {
              json.Read();
              json.Read();
              json.Read();
              json.Read();
            }
          }
        }
        return size;
      }
      /// <summary>
      /// Consumes the opening quote, then decodes characters into the reused buffer until the
      /// closing quote. If the input ends first, the text read so far is returned. Any character
      /// after a backslash that is not in the list below is dropped along with the backslash.
      /// </summary>
      public virtual string ParseString() {
        sb_parse_string.Length=0;
        var s = sb_parse_string;

        json.Read();
        var running = true;
        char c;
        while(running) {
          if(json.Peek() == -1) {
            running = false;
            break;
          }

          c = (char)json.Read();
          switch(c) {
          case '"':
            running = false;
            break;
          case '\\':
            if(json.Peek() == -1) {
              running = false;
              break;
            }

            c = (char)json.Read();
            switch(c) {
            case '"':
            case '\\':
            case '/':
              s.Append(c);
              break;
            case 'b':
              s.Append('\b');
              break;
            case 'f':
              s.Append('\f');
              break;
            case 'n':
              s.Append('\n');
              break;
            case 'r':
              s.Append('\r');
              break;
            case 't':
              s.Append('\t');
              break;
            case 'u':
              var hex = sb_parse_string_hex;
              hex.Length=0;
              for(int i = 0; i < 4; i++){
                hex.Append((char)json.Read());
              }
              int code;
              if(!int.TryParse(hex.ToString(), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code)) return null;
              s.Append((char)code);
              break;
            }
            break;
          default:
            s.Append(c);
            break;
          }
        }
        return s.ToString();
      }

      /// <summary>
      /// Builds the digits as one integer and counts those after the point, then scales once. For
      /// "-12.5" that gives 125 with one decimal place, 125 × 0.1 = 12.5, negated to -12.5. A minus
      /// anywhere in the word makes the result negative. The conditional mixes long and double, so
      /// the boxed result is always a double.
      /// </summary>
      public virtual object ParseNumberFast() {
        long integerPart = 0;
        long decimalPlaces = -1;
        bool isNeg = false;
        while(!( WORD_BREAK.IndexOf((char)json.Peek()) != -1)){
          char ch = (char)json.Read();
          if(ch == '.') {
            decimalPlaces = 0;
          }
          else if(ch == '-') {
            isNeg=true;
          }
          else {
            integerPart = integerPart * 10 + (ch - '0');
            if(decimalPlaces != -1) {
              decimalPlaces++;
            }
          }

          // (char)-1 is not a break character, so the end of input has to be checked here or the
          // loop would keep reading.
          if(json.Peek() == -1) break;
        }
        var v = decimalPlaces != -1 ? integerPart * PowersOf10[decimalPlaces] : integerPart;
        if(isNeg) v=-v;
        return v;
      }
      /// <summary>
      /// Reads the whole word up to a break character and parses it with the invariant culture, so
      /// "1.5" parses the same under any device locale, and exponents such as "1e3" are accepted.
      /// When parsing fails, TryParse sets v to 0, so a malformed number becomes 0.0. Integral
      /// numbers also come back as boxed doubles.
      /// </summary>
      public virtual object ParseNumber() {
        string number = NextWord;
        double v;
        double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out v);
        return v;
      }

      /// <summary>
      /// Stops at the first non-whitespace character or at the end of input.
      /// </summary>
      public virtual void EatWhitespace() {
        while(WHITE_SPACE.IndexOf((char)json.Peek()) != -1) {
          json.Read();
          if(json.Peek() == -1) break;
        }
      }

      /// <summary>
      /// Consumes characters up to, but not including, the next break character, which is left for
      /// NextToken. The end-of-input check plays the same role as in ParseNumberFast.
      /// </summary>
      private string NextWord {
        get {
          var s = sb_nextword;
          s.Length = 0;
          while(!( WORD_BREAK.IndexOf((char)json.Peek()) != -1)) {
            s.Append((char)json.Read());

            if(json.Peek() == -1) break;
          }
          return s.ToString();
        }
      }
      /// <summary>
      /// Skips whitespace and classifies the next character. Closing brackets and commas are
      /// consumed here, while opening brackets, quotes, colons and number starts are only peeked
      /// and left for the parse method. Any other character starts a bare word, which is consumed
      /// and matched against true, false and null; a word that matches none of them is NONE, the
      /// same token as end of input.
      /// </summary>
      protected TOKEN NextToken {
        get {
          EatWhitespace();

          if(json.Peek() == -1) {
            return TOKEN.NONE;
          }
          var c = (char)json.Peek();
          switch(c) {
          case '{':
            return TOKEN.CURLY_OPEN;
          case '}':
            json.Read();
            return TOKEN.CURLY_CLOSE;
          case '[':
            return TOKEN.SQUARED_OPEN;
          case ']':
            json.Read();
            return TOKEN.SQUARED_CLOSE;
          case ',':
            json.Read();
            return TOKEN.COMMA;
          case '"':
            return TOKEN.STRING;
          case ':':
            return TOKEN.COLON;
           // A minus or a digit marks a number, and ParseNumber reads the rest of it.
           case '-':
           case '0': case '1': case '2': case '3': case '4':
           case '5': case '6': case '7': case '8': case '9':
            return TOKEN.NUMBER;
          default:
            var word=NextWord; switch(word) {
                case "false": return TOKEN.FALSE;
                case "true": return TOKEN.TRUE;
                case "null": return TOKEN.NULL;
            }
            return TOKEN.NONE;
          }
        }
      }

      /// <summary>
      /// NONE stands both for the end of input and for an unrecognised word.
      /// </summary>
      public enum TOKEN {
        NONE,
        CURLY_OPEN,
        CURLY_CLOSE,
        SQUARED_OPEN,
        SQUARED_CLOSE,
        COLON,
        COMMA,
        STRING,
        NUMBER,
        TRUE,
        FALSE,
        NULL
      }
    }

    /// <summary>
    /// Serialize builds a fresh instance for each call, so the builder holds a single result.
    /// </summary>
    sealed class Serializer {
      StringBuilder builder;
      Serializer() {
        builder = new StringBuilder();
      }

      public static string Serialize(object obj) {
        var instance = new Serializer();

        instance.SerializeValue(obj);

        return instance.builder.ToString();
      }

      /// <summary>
      /// Checks run in this order: null, string, bool, List&lt;object&gt;, JsonDic, char, then
      /// SerializeOther. A bool's "True" or "False" is lowercased to the JSON literal. Lists of
      /// other element types and other dictionary types match none of these checks and are written
      /// as quoted ToString text.
      /// </summary>
      void SerializeValue(object value) {
        if(value == null){
          builder.Append("null");
          return;
        }

        string asStr;
        List<object> asArr;
        JsonDic asDic;


        if((asStr = value as string) != null) {
          SerializeString(asStr);
        }
        else if(value is bool) {
          builder.Append(value.ToString().ToLower());
        }
        else if((asArr = value as List<object>) != null) {
          SerializeArray(asArr);
        } else if((asDic = value as JsonDic) != null) {
            SerializeObject(asDic);
         }
        else if (value is char) {
         // A char is written as a one-character string.
         SerializeString (new string ((char)value, 1));
        }
        else {
          SerializeOther(value);
        }
      }

      /// <summary>
      /// Writes a comma before every entry except the first. Keys go through SerializeString and
      /// values recurse through SerializeValue, in the order obj.Keys gives.
      /// </summary>
      void SerializeObject(JsonDic obj){
        var first = true;

        builder.Append('{');

        foreach(var e in obj.Keys) {
          if(!first) {
            builder.Append(',');
          }
          SerializeString(e);
          builder.Append(':');

          SerializeValue(obj[e]);

          first = false;
        }

        builder.Append('}');
      }
      /// <summary>
      /// Uses the same comma pattern as SerializeObject, with each element recursing through
      /// SerializeValue.
      /// </summary>
      void SerializeArray(List<object> anArray){
        builder.Append('[');

        var first = true;
        foreach(var obj in anArray) {
          if(!first) {
            builder.Append(',');
          }

          SerializeValue(obj);

          first = false;
        }

        builder.Append(']');
      }
      void SerializeString(string str){
        builder.Append('\"');

        var charArray = str.ToCharArray();
        foreach(var c in charArray) {
          switch(c) {
          case '"':
            builder.Append("\\\"");
            break;
          case '\\':
            builder.Append("\\\\");
            break;
          case '\b':
            builder.Append("\\b");
            break;
          case '\f':
            builder.Append("\\f");
            break;
          case '\n':
            builder.Append("\\n");
            break;
          case '\r':
            builder.Append("\\r");
            break;
          case '\t':
            builder.Append("\\t");
            break;
          default:
            int codepoint = Convert.ToInt32(c);
            if((codepoint >= 32) && (codepoint <= 126)) {
              builder.Append(c);
            } else {
              builder.Append("\\u" + Convert.ToString(codepoint, 16).PadLeft(4, '0'));
            }
            break;
          }
        }

        builder.Append('\"');
      }
      /// <summary>
      /// Floats and the listed numeric types use the invariant culture, so the decimal separator is
      /// '.', which is what ParseNumber expects. Any other type is written as its ToString text in
      /// quotes.
      /// </summary>
      void SerializeOther(object value) {
        if(value is float) {
          builder.Append(((float)value).ToString(CultureInfo.InvariantCulture));
        }
        else if(value is int
                || value is uint
                || value is long
                || value is double
                || value is sbyte
                || value is byte
                || value is short
                || value is ushort
                || value is ulong
                || value is decimal) {
          builder.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
        } else {
          SerializeString(value.ToString());
        }
      }
    }
  }
}
