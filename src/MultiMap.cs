/*
 * Maps each key to a list of values and creates that list on the first Add for the key.
 */
using System.Collections.Generic;

namespace TelteLor{
	public class MultiMap<T,V>{
		Dictionary<T,List<V>> _dictionary=new Dictionary<T,List<V>>();

		public MultiMap(){
		}

    /// <summary>
    /// Each list is emptied before the dictionary is cleared, so lists handed out earlier by the
    /// indexer or TryGetValue become empty too.
    /// </summary>
    public void Clear(){
      foreach(T key in _dictionary.Keys){
        List<V> list=_dictionary[key];
        if(list==null)continue;
        list.Clear();
      }
      _dictionary.Clear();
    }
    public void Add(T key,V value){
			List<V> list;
			if(_dictionary.TryGetValue(key, out list)){
				list.Add(value);
			}else{
				list = new List<V> ();
				list.Add(value);
				_dictionary[key]=list;
			}
		}
		public IEnumerable<T> Keys{
			get{
				return _dictionary.Keys;
			}
		}
		/// <summary>
		/// A missing key gives a new empty list that is not stored, so adding to it does not change
		/// the map.
		/// </summary>
		public List<V> this [T key]{
			get{
				List<V> list;
				if(_dictionary.TryGetValue(key, out list)){
					return list;
				}
				return new List<V>();
			}
		}
		public bool HasKey(T key){
			return _dictionary.ContainsKey (key);
		}

		public bool TryGetValue(T key, out List<V> value){
			return _dictionary.TryGetValue (key, out value);
		}
		/// <summary>
		/// This counts keys, not values.
		/// </summary>
		public int Count{
			get{
				return _dictionary.Count;
			}
		}
	}
}
