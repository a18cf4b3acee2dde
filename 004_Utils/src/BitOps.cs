using System;

namespace Utils
{
  /// <summary> 
  ///  Static class providing functionality to handler bit operations as rotation, 
  ///  new bit state calculation, get/set of bits etc.
  /// </summary>
  public static class BitOps
  {
    /// <summary> Binary rotation of bits to the left.</summary>
    /// <param name="value"> The value to be shifted.</param>
    /// <param name="count">  Amount of bits to be rotated.</param>
    /// <returns> Shifted Value.</returns>
    public static uint RotateLeft32(uint value, int count)
    {
      // C# masks a uint shift count to its low 5 bits, so count 0 returns value unchanged and any
      // count acts as count mod 32; e.g. count 33 rotates by 1.
      return (value << count) | (value >> (32 - count));
    }
    /// <summary> Binary rotation of bits to the right.</summary>
    /// <param name="value"> The value to be shifted.</param>
    /// <param name="count">  Amount of bits to be rotated.</param>
    /// <returns> Shifted Value.</returns>
    public static ushort RotateRight16(ushort value, int count)
    {
      // The ushort is widened to int and the cast drops bits above 15; the result is a true
      // rotation only for count 0 to 16, e.g. count 4 turns 0x1234 into 0x4123.
      return (ushort)((value >> count) | (value << (16 - count)));
    }

    /// <summary> Binary rotation of bits to the right.</summary>
    /// <param name="value"> The value to be shifted.</param>
    /// <param name="count">  Amount of bits to be rotated.</param>
    /// <returns> Shifted Value.</returns>
    public static uint RotateRight32(uint value, int count)
    {
      // Same masking as RotateLeft32: count 0 and count 32 both return value unchanged.
      return (value >> count) | (value << (32 - count));
    }

    /// <summary>
    /// Returns the bits set in newSt but clear in oldSt, i.e. newSt &amp; ~oldSt. Example: oldSt
    /// 1010b, newSt 0110b gives all 1110b and result 0100b.
    /// </summary>
    public static UInt64 GetNewHBits(UInt64 oldSt, UInt64 newSt)
    {
      UInt64 res;
      UInt64 all = oldSt | newSt;
      res = oldSt ^ all;
      return res;
    }

    /// <summary> Retrieves the state of the bit at the specified position.
    /// </summary>
    /// <param name="data"> The value.</param>
    /// <param name="bit"> The position of the bit.</param>
    /// <returns> If the passed bit is set true otherwise false.</returns>
    public static bool GetBit(ulong data, int bit)
    {
      // The shift count is masked to 6 bits, so valid positions are 0 to 63 and bit 64 tests bit
      // 0.
      if ((data & ((ulong)1 << bit)) != 0) 
        return true;
      else
        return false;
    }
    /// <summary> Retrieves the state of the bit at the specified position.
    /// </summary>
    /// <param name="data"> The value.</param>
    /// <param name="bit"> The position of the bit.</param>
    /// <returns> If the passed bit is set true otherwise false.</returns>
    public static bool GetBit(uint data, int bit)
    {
      // Shift count masked to 5 bits: valid positions are 0 to 31, and bit 32 tests bit 0.
      if ((data & ((uint)1 << bit)) != 0)
        return true;
      else
        return false;
    }
    /// <summary>
    ///  Sets or clears the bit with the specified position all other bits remain untouched. 
    ///  If the first parameter isn't a referenced variable, the function won't have any effect.
    /// </summary>
    /// <param name="data"> The value the bit.</param>
    /// <param name="bit"> The position of the bit.</param>
    /// <param name="set"> True to set the bit, false to clearm it.</param>
    public static void SetBit(ref ulong data, int bit, bool set)
    {
      if (set)
        data = data | ((ulong)1 << bit);
      else
        data = data & ~((ulong)1 << bit);
    }
    /// <summary>
    ///  Sets or clears the bit with the specified position all other bits remain untouched. 
    ///  If the first parameter isn't a referenced variable, the function won't have any effect.
    /// </summary>
    /// <param name="data"> The value the bit.</param>
    /// <param name="bit"> The position of the bit.</param>
    /// <param name="set"> True to set the bit, false to clearm it.</param>
    public static void SetBit(ref uint data, int bit, bool set)
    {
      if (set)
        data = data | ((uint)1 << bit);
      else
        data = data & ~((uint)1 << bit);
    }
    /// <summary>
    ///  Sets or clears the bit with the specified position all other bits remain untouched. 
    ///  If the first parameter isn't a referenced variable, the function won't have any effect.
    /// </summary>
    /// <param name="data"> The value the bit.</param>
    /// <param name="bit"> The position of the bit.</param>
    /// <param name="set"> True to set the bit, false to clearm it.</param>
    public static void SetBit(ref UInt16 data, int bit, bool set)
    {
      // Works on a 32-bit copy and truncates back, so positions 16 to 31 leave data unchanged.
      uint temp = (uint)data;
      SetBit(ref temp, bit, set);
      data = (UInt16)temp;
    }
    /// <summary>
    ///  Sets or clears the bit at the specified position all other bits remain untouched. 
    ///  If the first parameter isn't a referenced variable, the function won't have any effect.
    /// </summary>
    /// <param name="data"> The value the bit.</param>
    /// <param name="bit"> The position of the bit.</param>
    /// <param name="set"> True to set the bit, false to clearm it.</param>
    public static void SetBit(ref byte data, int bit, bool set)
    {
      // As above; positions 8 to 31 leave data unchanged.
      uint temp = (uint)data;
      SetBit(ref temp, bit, set);
      data = (byte)temp;
    }

    /// <summary>
    ///  Returns the number of bits in the given value that are set.
    /// </summary>
    /// <param name="data"> The Value.</param>
    /// <returns> Number of bits that are set. </returns>
    public static int GetSetBitCount(uint data)
    {
      int res = 0;
      for (byte i = 0; i < 32; i++)
        if (GetBit(data, i))
          res++;
      return res;
    }
  }
}
