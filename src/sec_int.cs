/*
 * Wraps primitive values, dates and strings so that each is stored XORed with a key, and GetValue
 * XORs again to recover it. Each type has its own static key, read once per run from the clock's
 * ticks when the type is first initialised. Implicit conversions let the wrappers stand in for the
 * plain types, and each conversion from a plain value allocates a new wrapper.
 */
using System;
using UnityEngine;
namespace TelteLor {
    /// <summary>
    /// This abstract base only declares storage fields, and sec_complex adds an abstract GetValue
    /// for typed subclasses.
    /// </summary>
    public abstract class sec_base
    {
        private byte[] first_data;
        private byte[] second_data;
        private static byte[] shared_data;
        
        protected sec_base()
        {
        }
    }
    public abstract class sec_complex<T> : sec_base 
    {
        public abstract T GetValue();
        public sec_complex()
        {
        }
    }
    /// <summary>
    /// 解決記憶體掃描加速方案
    /// 將int型別轉成sec_int
    /// 可輕易防範只搜尋特定值的掃瞄，改變值，所以需要異或
    /// 但記憶體掃瞄可能會因為只搜尋int，sec_int根本不會被掃到，所以還要打亂記憶體
    /// 這就是為什麼，你有const int key，but 仍需執行時異或的理由了
    /// 但如果考慮到資安問題(盜取)則使用動態key，為了防範記憶體掃瞄
    /// </summary>
    public class sec_int {
      /// <summary>
      /// The field holds c XOR key. With key 5 and c 3 it stores 6, and GetValue returns 6 ^ 5 = 3.
      /// Zero is stored as the key itself.
      /// </summary>
      int value = 0;
      public sec_int(int c){
        value=c ^ key;
      }
      public sec_int(){
        value=0 ^ key;
      }
		  /// <summary>
		  /// This static initialiser runs once, before the first instance is created, and the cast
		  /// keeps the low 32 bits of the ticks.
		  /// </summary>
		  private static int key=(int)DateTime.UtcNow.Ticks;
      public int GetValue(){
        return this.value ^ key;
      }
      public string ToString(string format){
        return GetValue().ToString (format);
      }
      public override string ToString(){
        return GetValue().ToString ();
      }
      /// <summary>
      /// A null wrapper converts to 0 instead of throwing.
      /// </summary>
      public static implicit operator int (sec_int si){
        if(si==null)
          return 0;
        return si.GetValue();
      }
      public static implicit operator sec_int (int c){
        return new sec_int(c);
      }
    }
    public class sec_byte {
      byte value = 0;
      public sec_byte(byte c){
        value=(byte)(c ^ key);
      }
      public sec_byte(){
        value=(byte)(0 ^ key);
      }
		  /// <summary>
		  /// The cast keeps only the low 8 bits of the ticks.
		  /// </summary>
		  private static byte key=(byte)DateTime.UtcNow.Ticks;
      public byte GetValue(){
        return (byte)(this.value ^ key);
      }
      public string ToString(string format){
        return GetValue().ToString (format);
      }
      public override string ToString(){
        return GetValue().ToString ();
      }
      public static implicit operator byte (sec_byte si){
        if(si==null)
          return 0;
        return si.GetValue();
      }
      public static implicit operator sec_byte (byte c){
        return new sec_byte(c);
      }
    }

    public class sec_short {
      short value = 0;
      public sec_short(short c){
        value=(short)(c ^ key);
      }
      public sec_short(){
        value=(short)(0 ^ key);
      }
		  /// <summary>
		  /// The cast keeps only the low 16 bits of the ticks.
		  /// </summary>
		  private static short key=(short)DateTime.UtcNow.Ticks;
      public short GetValue(){
        return (short)(this.value ^ key);
      }
      public string ToString(string format){
        return GetValue().ToString (format);
      }
      public override string ToString(){
        return GetValue().ToString ();
      }
      public static implicit operator short (sec_short si){
        if(si==null)
          return 0;
        return si.GetValue();
      }
      public static implicit operator sec_short (short c){
        return new sec_short(c);
      }
    }

    public class sec_long{
      long value = 0;
      public sec_long(long c){
        value=c ^ key;
      }
      public sec_long(){
        value=0 ^ key;
      }
		  private static long key=DateTime.UtcNow.Ticks;
      public long GetValue(){
        return this.value ^ key;
      }
      /// <summary>
      /// SetValue changes the value in place, which sec_DateTime uses instead of allocating a new
      /// wrapper.
      /// </summary>
      public void SetValue(long l){
        this.value=l ^ key;

      }
      public string ToString(string format){
        return GetValue().ToString (format);
      }
      public override string ToString(){
        return GetValue().ToString ();
      }
      public static implicit operator long (sec_long si){
        if(si==null)
          return 0;
        return si.GetValue();
      }
      public static implicit operator sec_long (long c){
        return new sec_long(c);
      }
    }

    public class sec_double{
      long value = 0;
      /// <summary>
      /// The double's 64 bits are reinterpreted as a long through a pointer, so the XOR works on
      /// the raw bit pattern, and GetValue reverses it bit for bit. This needs unsafe code enabled.
      /// </summary>
      public unsafe sec_double(double c){
        value=*((long*)&c) ^ key;
      }
      public unsafe sec_double(){
        double t=0;
        value=*((long*)&t) ^ key;
      }
		  private static long key=DateTime.UtcNow.Ticks;
      public unsafe double GetValue(){
        long real_value=this.value ^ key;
        return  *((double*) (&real_value));
      }
      public string ToString(string format){
        return GetValue().ToString (format);
      }
      public override string ToString(){
        return GetValue().ToString ();
      }
      public static implicit operator double (sec_double si){
        if(si==null)
          return 0;
        return si.GetValue();
      }
      public static implicit operator sec_double (double c){
        return new sec_double(c);
      }
    }
    public class sec_float{
      int value = 0;
      public unsafe sec_float(float c){
        value=*((int*)&c) ^ key;
      }
      public sec_float(){
        // A float zero has all-zero bits, so the int 0 matches it without a pointer cast.
        int t=0;
        value=t ^ key;
      }
		  private static int key=(int)DateTime.UtcNow.Ticks;
      public unsafe float GetValue(){
        int real_value=this.value ^ key;
        return  *((float*) (&real_value));
      }
      public string ToString(string format){
        return GetValue().ToString (format);
      }
      public override string ToString(){
        return GetValue().ToString ();
      }
      public static implicit operator float (sec_float si){
        if(si==null)
          return 0;
        return si.GetValue();
      }
      public static implicit operator sec_float (float c){
        return new sec_float(c);
      }
    }
    public class sec_bool {
      bool value = false;
      public sec_bool(bool c){
        value=c ^ key;
      }
      public sec_bool(){
        bool t=false;
        value=t ^ key;
      }
		  private static bool key;
      /// <summary>
      /// On bools, XOR is a logical exclusive or, so the key is a single bit taken from the parity
      /// of the ticks. When the key is true, the stored value is the negation.
      /// </summary>
      static sec_bool(){
        if((DateTime.UtcNow.Ticks%2)==0){
          key=true;
        }else{
          key=false;
        }
      }
      public bool GetValue(){
        return this.value ^ key;
      }
      public override string ToString(){
        return GetValue().ToString ();
      }
      public static implicit operator bool (sec_bool si){
        if(si==null)
          return false;
        return si.GetValue();
      }
      public static implicit operator sec_bool (bool c){
        return new sec_bool(c);
      }
    }
	
    public class sec_DateTime{
      /// <summary>
      /// The date is kept as its ticks inside a sec_long, so it uses sec_long's encoding.
      /// </summary>
      sec_long tick=new sec_long();
      public sec_DateTime(DateTime c){
        tick.SetValue(c.Ticks);
      }

      public sec_DateTime(){
      }
      /// <summary>
      /// The kind is not stored, so every result is DateTimeKind.Unspecified whatever the input's
      /// kind was.
      /// </summary>
      public DateTime GetValue(){
        return new DateTime(tick.GetValue(),DateTimeKind.Unspecified);
      }
      public long GetTick(){
        return tick.GetValue();
      }
      public string ToString(string format){
        return GetValue().ToString (format);
      }
      public override string ToString(){
        return GetValue().ToString ();
      }
      public static implicit operator DateTime (sec_DateTime si){
        // A null wrapper converts through a fresh instance with tick 0, which is
        // DateTime.MinValue.
        if(si==null)
          si=new sec_DateTime();
        return si.GetValue();
      }
      public static implicit operator sec_DateTime (DateTime c){
        return new sec_DateTime(c);
      }
    }

    public class sec_string {
      /// <summary>
      /// Each char is XORed separately with a 16-bit key, and null marks the parameterless state.
      /// </summary>
      char[] char_data;
      public sec_string(string c){
        char_data=new char[c.Length];
        for(int i=0; i<c.Length; ++i){
          char_data[i]=(char)(c[i] ^ key);
        }
      }
      public sec_string(){
        char_data=null;
      }
		  private static char key=(char)DateTime.UtcNow.Ticks;
      /// <summary>
      /// Both the parameterless state and an empty string count as empty.
      /// </summary>
      public bool IsEmpty(){
        return char_data==null || char_data.Length==0;
      }
      /// <summary>
      /// Decodes into a new array on every call, so each GetValue or conversion builds a new
      /// string.
      /// </summary>
      public string GetValue(){
        if(char_data==null)
          return string.Empty;
        char[] realchar_data=new char[char_data.Length];
        for(int i=0; i<char_data.Length; ++i){
          realchar_data[i]=(char)(char_data[i] ^ key);
        }
        return new string(realchar_data);
      }
      public override string ToString(){
        return GetValue();
      }
      public static implicit operator string (sec_string si){
        return si.GetValue();
      }
      public static implicit operator sec_string (string c){
        return new sec_string(c);
      }
    }
}
