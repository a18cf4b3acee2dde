using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using System.Text;
using System.ComponentModel;
using System.Globalization;
using System.IO;

namespace Utils
{
    public static class Conv
    { // RÜckgaben als Bool prüfen, ob Wert in Grenzen lag und deshalb begrenzt wurde
        /// <summary>
        /// Reads little-endian on x86 via BitConverter and advances index by 2, so successive calls
        /// walk a packed record field by field.
        /// </summary>
        public static void FromStream( out short target, byte[] stream, ref int index)
        { // Extrahiert short aus Byte-Stream und setzt Index auf nächste Postion
            target = BitConverter.ToInt16(stream, index);
            index += Marshal.SizeOf(target);
        }
        public static void FromStream(out int target, byte[] stream, ref int index)
        { // Extrahiert int aus Byte-Stream und setzt Index auf nächste Postion
            // Advances index by 4; throws if fewer than 4 bytes remain after index.
            target = BitConverter.ToInt32(stream, index);
            index += Marshal.SizeOf(target);
        }
        public static void FromStream( out ushort target, byte[] stream, ref int index)
        { // Extrahiert ushort aus Byte-Stream und setzt Index auf nächste Postion
            target = BitConverter.ToUInt16(stream, index);
            index += Marshal.SizeOf(target);
        }
        public static void FromStream(out byte target, byte[] stream, ref int index)
        { // Extrahiert byte aus Byte-Stream und setzt Index auf nächste Postion
            // Single-byte reads have no endianness; index grows by exactly 1.
            target = stream[index];
            index += 1;
        }
        public static void FromStream(out sbyte target, byte[] stream, ref int index)
        { // Extrahiert sbyte aus Byte-Stream und setzt Index auf nächste Postion
            // Plain cast reinterprets the byte, so 0xFF becomes -1.
            target = (sbyte)stream[index];
            index += 1;
        }

        public static byte[] SerializeExact(object anything) 
        { // Die nachfolgende Methode dient zur Serialisierung von Objekten.
          // Sie konvertiert ein Objekt in ein Byte-Array.
          // AllocHGlobal reserviert unverwalteten Speicher in der größe vom Objekt und liefert die Startadresse.
          // StructureToPtr: Schreibt das Objekt an die Startadresse
          // Copy: Kopiert den Speicherbereich des Objekts als Byte-String in das Byte-Array
          // FreeHGlobal gibt den vorher reservierten Speicher wieder frei.

            int rawsize = Marshal.SizeOf(anything);
            // The size is the marshalled size, which can differ from the managed size when the
            // type carries layout attributes.
            IntPtr buffer = Marshal.AllocHGlobal(rawsize);
            Marshal.StructureToPtr(anything, buffer, false);
            byte[] rawdatas = new byte[rawsize];
            // The buffer is freed only on the normal path; an exception in StructureToPtr or Copy
            // skips FreeHGlobal.
            Marshal.Copy(buffer, rawdatas, 0, rawsize);
            Marshal.FreeHGlobal(buffer);
            return rawdatas;
        }

        public static object RawDeserialize(byte[] rawdatas, System.Type anytype)
        { // Die nachfolgende Methode dient zur Deserialisierung von Objekten.
          // Sie konvertiert ein Byte-Array in ein Objekt.
          // AllocHGlobal reserviert unverwalteten Speicher in der größe vom empfangenen Byte-Array und lief
          // Copy: Kopiert das Byte-Array in den reservierten Speicher
          // PtrToStructure: Wandelt den Speicherbereich in ein Objekt.
          // FreeHGlobal gibt den vorher reservierten Speicher wieder frei.

          // Mögliche Funktionstypen, die mehrere Datensätze zurück liefern können,
          // sind nicht machbar. "anytype" ist im Rumpf als konstant zu betrachten.

            int rawsize = Marshal.SizeOf(anytype);
            // A stream shorter than the struct yields null rather than an exception, so callers
            // must check for null; longer streams are accepted and the extra bytes ignored.
            if (rawsize > rawdatas.Length)
                return null;

            IntPtr buffer = Marshal.AllocHGlobal(rawsize);
            Marshal.Copy(rawdatas, 0, buffer, rawsize);
            object targ = Marshal.PtrToStructure(buffer, anytype);
            Marshal.FreeHGlobal(buffer);
            return targ;
        }

        /// <summary>
        /// Copies the whole source into target starting at targetindex; throws if target lacks room
        /// for source.Length bytes.
        /// </summary>
        public static void ToByteArr( byte[] target, int targetindex, byte[] source)
        { // täglich hundertmal gebrauchte hirnlose Kopiererei
            // Ziel muss das Byte-Array sein, da sonst die Erzeugung innerhalb des Unterprogramms
            // erfolgen müsste, was gegen die Declare-Definitionen verstößt.

            //  target sollte auch < als das sein, was die Quelle dazu sagt
            Int32 targlen = target.Length;

            // Array kopieren
            Array.Copy(source, 0, target, targetindex, source.Length);
        }
        public static byte[] ToByteArr(byte[] source, int sourceIndex)
        {
            byte[] tmp;
            // Returns the tail from sourceIndex on; sourceIndex equal to Length gives an empty
            // array.
            int blen = source.Length - sourceIndex;
            tmp = new byte[blen];
            Array.Copy(source, sourceIndex, tmp, 0, blen);
            return tmp;
        }
        public static bool Begrenzen(ref double val, double maxval, double minval)
        { // Begrenzt einen Wert auf das passende min-max.
          // Wird der Wert verändert, wird [true] zurückgegeben.
            bool ret = false;
            // Checks max first, so if maxval < minval the result is maxval for large values and
            // minval for small ones.
            if (val > maxval)
            {
                val = maxval;
                ret = true;
            }
            else if (val < minval)
            {
                val = minval;
                ret = true;
            }
            return ret;
        }
        public static bool Begrenzen(ref int val, int maxval, int minval)
        { // Begrenzt einen Wert auf das passende min-max.
          // Wird der Wert verändert, wird [true] zurückgegeben.
            bool ret = false;
            if (val > maxval) { val = maxval; ret = true; }
            else if (val < minval) { val = minval; ret = true; }
            return ret;
        }
        /// <param name="noHourLimit">stündenlimit auf 99999 angeheben um auch noch dann auf dem RC60 angezeigt zu werden</param>
        public static string SecToString(uint sec, bool dispSec , bool noHourLimit)
        {
            uint min;
            uint hours;
            // 359999 seconds is 99:59:59, the largest value that fits two hour digits.
            UInt32 maxVal = 360000-1;
            String strSec = "";

            if (noHourLimit)
            {
                // With noHourLimit the cap becomes 359999999 seconds (99999:59:59), and the input
                // is clamped so the dashes are never shown.
                maxVal = 360000000-1;
                if (sec > maxVal)
                    sec = maxVal;
            }

            // Clamping to maxVal+1 keeps one out-of-range value that selects the dash display
            // below.
            if (sec > maxVal+1)
                sec = maxVal+1;

            min = (sec / 60) % 60;
            hours = sec / 3600;

            if (sec <= maxVal)
            {
                if (dispSec)
                {
                    // Example: 3725 seconds gives 01:02:05; hours are not wrapped at 24.
                    strSec = String.Format("{0,2:00}:{1,2:00}:{2,2:00}", hours,  min, sec % 60 );
                }
                else
                {
                    strSec = String.Format("{0,2:00}:{1,2:00}", hours, min);
                }
            }
            else
            {
                strSec = dispSec ? "--:--:--" : "--:--";

            }

            return strSec;
        }

        /// <summary>
        /// A C# implementation of the strtod function
        /// </summary>
        /// <param name="str">The string to convert</param>
        /// <returns>The number represented by the string.</returns>
        public static double StringToDouble(string str, string dezSep)
        {
            // A fresh NumberFormatInfo is culture-invariant apart from the separator, so parsing
            // does not follow the machine locale.
            NumberFormatInfo format = new NumberFormatInfo();

            format.NumberDecimalSeparator = dezSep;

            return Double.Parse(str, format);
        }
        public static bool IsNumeric(char ch)
        {
            return (ch >= '0' && ch <= '9');
        }
        public static bool IsHexNumeric(char ch)
        {
            char up = char.ToUpper( ch );

            // The ToUpper result is tested only for letters; digits pass through IsNumeric on the
            // original char.
            return IsNumeric(ch) || ( up >= 'A' && up <= 'F'  );
        }

        public static string[] StringSplitNotNumeric(string str)
        {
            ArrayList resStr = new ArrayList();
            string aktStr = "";
            int len = str.Length;
            int i;
            bool xle;
            bool lastXle = false;

            for (i = 0; i < len; ++i)
            {
                // Only ASCII digits count; example "a12b3" gives {"12","3"}.
                xle = str[i] >= '0' && str[i]<= '9';
                if (xle)
                {
                    aktStr = aktStr + str[i];
                }
                else 
                {
                    if (lastXle)
                    {
                        resStr.Add( aktStr);
                        aktStr = "";
                    }
                }
                lastXle = xle;
            }
            // Flushes a digit run that reaches the end of the string.
            if (aktStr != "")
            {
                resStr.Add(aktStr);
            }
            return (string[]) resStr.ToArray(typeof( string));
        }
        public static string VersionToString( Version ver)
        {
            // Minor is zero-padded to two digits, so version 1.5 becomes "V1.05".
            return String.Format("V{0}.{1:00}", ver.Major, ver.Minor);
        }

        /// <summary>
        /// Kürzt einen String auf eine Maximallänge.
        /// Falls der String kürzer ist oder null, so wird der Original-String zurück geliefert.
        /// </summary>
        /// <param name="str">Kürzender String</param>
        /// <param name="length">Die gewünschte Maximallänge des zurück gelieferten Strings</param>
        /// <returns>Der gekürzte String</returns>
        public static string StringCut(string str, int length)
        {
            if (str == null) return str;

            int len = str.Length;

            if (len > length)
                len = length;

            // A negative length makes Substring throw.
            return str.Substring(0, len);
        }

        /// <summary>
        /// Kürzt einen String auf eine Maximallänge.
        /// Falls der String kürzer ist oder null, so wird der Original-String zurück geliefert.
        /// Falls der String gekürzt wird, so wird er mit einem sog. Continuity-Character abgeschlossen, falls dieses übergeben wurde.
        /// </summary>
        /// <param name="str">Kürzender String</param>
        /// <param name="length">Die gewünschte Maximallänge des zurück gelieferten Strings</param>
        /// <param name="scc">String, der einen Underflow charakterisiert</param>
        /// <returns>Der gekürzte String</returns>
        public static string StringCut(string str, int length, string scc)
        {
            // scc must not be null; a cut string ends in scc and still fits length in total.
            if (length < scc.Length)
                throw new ArgumentException("length must >= scc.Length!", "length");

            if (str == null)
                return str;

            // Example: "abcdef", 4, "~" gives "abc~".
            if ( length > 0 && str.Length > length)
                return StringCut(str, length - scc.Length) + scc;
            else
                return StringCut(str, length);
        }

        /// <summary>
        /// Liefert einen String von Anfang bis ausschließlich des ersten '\0'
        /// </summary>
        public static string StringCut0Term(string str)
        {
            string ret = str;
            string tmp;
            int ndx;
            
            // str must not be null; IndexOfAny throws on null.
            ndx = ret.IndexOfAny(new char[] { '\0' });

            if (ndx >= 0)
            {
                tmp = Conv.StringCut(str, ndx);
            }
            else
            {
                tmp = str;
            }

            return tmp;
        }

        /// <summary>
        /// Behält nur alle numerische Zeichen im String bei
        /// </summary>
        public static string StringRemoveNotNumeric(string inVal)
        {
            StringBuilder res = new StringBuilder();
            foreach (char ch in inVal)
            { // Ziffern '0' bis '9'
                if (ch >= '0' && ch <= '9')
                    res.Append(ch);
            } // endwhile

            string ret;
            if (res.Length > 0)
                ret = res.ToString();
            else
                ret = "";

            return ret;
        }
        public static string StringASCIIFromByteArr(byte[] buff, int maxLen)
        {
            Encoding enc = System.Text.Encoding.ASCII;
            string ret;
            try
            {
                // A maxLen above the buffer size is reduced rather than throwing; any exception,
                // such as a null buffer or negative maxLen, yields "".
                if (maxLen > buff.Length)
                    maxLen = buff.Length;

                ret = enc.GetString(buff, 0, maxLen);
                ret = Conv.StringCut0Term(ret);
            }
            catch
            {
                ret = "";
            }
            return ret;
        }
        public static string StringASCIIFromByteArr(byte[] buff, int index, int maxLen)
        {
            Encoding enc = System.Text.Encoding.ASCII;
            // Copies the tail from index so the overload below starts decoding at that offset.
            int Len = buff.Length - index;
            byte[] barr = new byte[Len];
            Array.Copy(buff, index, barr, 0, Len);
            return StringASCIIFromByteArr(barr, maxLen);
        }
        public static byte[] StringASCIIToByteArrLimLength(string str, int maxLength)
        {
            if (maxLength < 1)
                throw new ArgumentException("Not allowed!", "maxLength");

            // Keeps at most maxLength-1 chars and returns maxLength bytes, so one slot is always
            // left for the terminating zero.
            if (str.Length >= maxLength)
            {
                str = str.Substring(0, maxLength - 1);
            }

            return Conv.StringASCIIToByteArr(str, maxLength);
        }
        /// <summary>
        /// Wandelt einen String in ein Bytearray.
        /// </summary>
        /// <param name="str">Zu wandelnder String in ASCII</param>
        /// <param name="length">Ist length &lt;= 0, wird die Größe des durch den String gegebenen Array genommen und um +1 überdimensioniert.
        /// Ist length größer als 0, wird das bekommene Array in der Größe des length-Parameters gewandelt. 
        /// Der restliche Platz im Zielarray wird mit '\0' belegt. Längere Quellen, als indiziert, werden abgeschnitten.</param>
        /// <returns>Bytearray des ASCII-Strings</returns>
        public static byte[] StringASCIIToByteArr(string str, int length)
        { // Character-Array -> Byte-Array
            int i;

            // einen Char auf 8-Bit-Byte konvertieren. Mehr nicht! 
            // Quelle konvertieren:
            Encoding enc = System.Text.Encoding.ASCII;
            // Non-ASCII characters are encoded as '?' by the ASCII encoding.
            byte[] test = enc.GetBytes(str);

            byte[] buff;

            if (length <= 0)
            {
                //  Ziel-Array erzeugen
                buff = new byte[str.Length + 1];

                // Char-String ins Byte-Array umkopieren
                test.CopyTo(buff, 0);
            }
            else
            {
                buff = new byte[length];
                // Reserves the last byte as zero; example: "ABCD" with length 3 gives 'A','B',0.
                length--;
                if (length> test.Length)
                    length = test.Length;
                // length ist testlen max length-1, denn im Falle test.Length-1 wird der letzte Char von test nicht mit kopiert,
                // letzter Char in buf ist aber immer \0 (ASCIIZ)

                // Char-String ins Byte-Array umkopieren
                for (i = 0; i < length; i++)
                {
                    buff[i] = test[i];
                } // endfor
            }
            return buff;
        }

        /// <summary>
        /// Konvertiert einen String in einen double-Wert
        /// </summary>
        /// <param name="str">Zu konvertierender String-Wert</param>
        /// <returns>Der double-Wert</returns>
        public static double StringToDouble(string str)
        { // wandelt Strceichenkette in float um
            return StringToDouble(str, ".");
        }
        public static string DoubleToString(double val, int nachkomma)
        { // wandelt float-Wert in Strceichenkette um
            String erg;

            // Clones the current culture so group and decimal separators follow the user locale
            // while the digit count is overridden.
            NumberFormatInfo provider = (NumberFormatInfo)CultureInfo.CurrentCulture.NumberFormat.Clone();
            provider.NumberDecimalDigits = nachkomma;

            // "N" adds group separators, e.g. 1234.5 with 1 digit gives "1,234.5" in an English
            // culture.
            erg = val.ToString("N", provider);

            return erg;
        }
        public static int DoubleToInt32(double val)
        {
            // Clamps before converting so Convert.ToInt32 cannot overflow; it rounds half to even.
            Begrenzen(ref val, Int32.MaxValue, Int32.MinValue);
            return Convert.ToInt32(val);
        }
        public static UInt32 DoubleToUInt32(double val)
        {
            Begrenzen(ref val, UInt32.MaxValue, UInt32.MinValue);
            return Convert.ToUInt32(val);
        }
        public static UInt16 IntToUint16(Int32 val)
        {
            Begrenzen(ref val, UInt16.MaxValue, UInt16.MinValue);
            return (UInt16)val;
        }
        public static byte IntToByte(int val)
        {
            Begrenzen(ref val, byte.MaxValue, byte.MinValue);
            return (byte)val;
        }

        /// <summary>
        /// Rundet Auf
        /// </summary>
        public static int RoundUpToInt(double val)
        {
            int res;
            // Values outside int saturate instead of wrapping.
            if (val > int.MaxValue)
                res = int.MaxValue;
            else if (val < int.MinValue)
                res = int.MinValue;
            else
            {
                res = (int)val;
                // The cast truncates toward zero, so only positive fractions step up; -1.5 gives
                // -1.
                if ((val - res) > 0.0)
                    res++;
            }

            return res;   
        }
        /// <summary>
        /// Rundet ab
        /// </summary>
        public static int RoundDownToInt(double val)
        {
            int res;
            if (val > int.MaxValue)
                res = int.MaxValue;
            else if (val < int.MinValue)
                res = int.MinValue;
            else
            {
                // The cast truncates toward zero, so negative fractions step down; -1.5 gives -2.
                res = (int)val;
                if ((val - res) < 0.0)
                    res--;
            }

            return res;
        }

        public static sbyte DoubleToSbyte(double val)
        {
            Begrenzen(ref val, sbyte.MaxValue, sbyte.MinValue);
            return Convert.ToSByte(val);
        }
        public static Int16 DoubleToInt16(double val)
        {
            Begrenzen(ref val, Int16.MaxValue, Int16.MinValue);
            return Convert.ToInt16(val);
        }
        public static Toutput[] ArrayConvert<Tinput, Toutput>(Tinput[] inArr)
        {
            Toutput[] outArr = new Toutput[inArr.Length];
            // Uses the converter of the output type; it throws NotSupportedException when no
            // conversion exists.
            TypeConverter conv = TypeDescriptor.GetConverter(typeof(Toutput));
            for (int i = 0; i < inArr.Length; ++i)
            {
                outArr[i] = conv.CanConvertFrom(typeof(Tinput))
                    ? (Toutput)conv.ConvertFrom(inArr[i])
                    : (Toutput)conv.ConvertTo( inArr[i],  typeof(Toutput) );
            }
            return outArr;
        }
        public static object[] ArrToObjectArr <InputType> (InputType[] val)
        {
            object[] retArr = new object[val.Length];
            for (int i = 0; i < val.Length; ++i)
            {
                retArr[i] = val[i];
            }
            return retArr;
        }
        public static double[] Int16ArrToDoubleArr( Int16[] val, double mult )
        {
            double[] retArr = new double[val.Length];
            for (int i = 0; i < retArr.Length; ++i)
            {
                retArr[i] = val[i] * mult;
            }
            return retArr;
        }
        public static int[] Int16ArrToIntArr(Int16[] val)
        {
            int[] retArr = new int[val.Length];
            for (int i = 0; i < retArr.Length; ++i)
                retArr[i] = val[i];

            return retArr;
        }
        public static Int16[] IntArrToInt16Arr(int[] val)
        {
            Int16[] retArr = new Int16[val.Length];
            for (int i = 0; i < retArr.Length; ++i)
            {
                // Unlike the clamping helpers, an out-of-range value throws.
                if (val[i] < Int16.MinValue || val[i] > Int16.MaxValue)
                    throw new ArgumentException("Range violation! ", "val");
                retArr[i] = (Int16)val[i];
            }
            return retArr;
        }
        public static UInt16 DoubleToUint16(double val)
        {
            Begrenzen(ref val, UInt16.MaxValue, UInt16.MinValue);
            return Convert.ToUInt16(val);
        }
        public static byte DoubleToByte(double val)
        {
            Begrenzen(ref val, byte.MaxValue, byte.MinValue);
            // The cast truncates, while DoubleToUint16 rounds via Convert.
            return (byte)val;
        }

        /// <summary>
        /// Liefert einen Int-Array der Enum-Objekte des als Parameter gegebenen Enum-Typs
        /// </summary>
        /// <param name="enumType">Der Enum-Typ (System.Enum)</param>
        /// <returns>Ein Int-Array</returns>
        public static int[] EnumGetValues(Type enumType)
        {
            // Only a direct enum type passes; any other Type throws.
            if (enumType.BaseType == typeof(System.Enum))
            {
                FieldInfo[] fInfo = enumType.GetFields(BindingFlags.Static | BindingFlags.Public );
                int[] values = new int[fInfo.Length];
                for (int i = 0; i < fInfo.Length; i++)
                {
                    // Unboxing to int throws for enums whose underlying type is not int.
                    values[i] = (int)fInfo[i].GetValue(null);
                }
                return values;
            }
            else
                throw new ArgumentException("enumType parameter is not a System.Enum");
        }

        /// <summary>
        /// Liefert eine Liste der Enum-Objekte des als Parameter gegebenen Enum-Typs
        /// </summary>
        /// <param name="enumType">Der Enum-Typ (System.Enum)</param>
        /// <returns>Eine Liste</returns>
        public static string[] EnumGetNames(Enum en)
        {
            Type enumType = en.GetType();
            return EnumGetNames(enumType);
        }
        public static string[] EnumGetNames(Type enumType)
        {
            ArrayList names = new ArrayList();
            foreach (FieldInfo fInfo in enumType.GetFields(BindingFlags.Static | BindingFlags.Public ))
            {
                names.Add(fInfo.Name);
            }
            return (string[])names.ToArray(typeof(string));
        }

        public static string EnumClassGetItemName(Type tp, int x)
        {
            string res = "";
            foreach( FieldInfo fi in tp.GetFields( BindingFlags.Static | BindingFlags.Public ) )
            {
                
                bool isStatic = fi.IsStatic;
                if( isStatic)
                {
                    // Only int fields are compared; the first match wins, and no match returns "".
                    if (fi.FieldType == typeof(Int32))
                    {
                        int w = (int)fi.GetValue(null);
                        if (w == x)
                        {
                            res = fi.Name;
                            break;
                        }
                    }
                }
            }

            return res;
        }

        public static Enum EnumSet<T>(int val)
        {
            // T must be an enum with int underlying type or the unboxing throws.
            return (Enum)(object)(T)(object)val;
        }
        public static bool EnumSetIfDefined<T>(ref T enu, int val)
        {
            bool res = false;
            if (Enum.IsDefined(typeof(T), val))
            {
                enu = (T)(object)val;
                res = true;
            }
            return res;
        }
        public static int EnumGetCount(Enum en)
        {
            Type enumType = en.GetType();
            return enumType.GetFields( BindingFlags.Static | BindingFlags.Public).Length;
        }
        
        public static string IntToHexString( Int64 x, int stellen, string prefix)
        {
            // Example: 255, 4 digits, "0x" gives "0x00FF"; negative values print as 64-bit two's
            // complement.
            string sp = "{0}{1:X"+ stellen.ToString() + "}";
            return String.Format(sp, prefix, x);
        }
        public static string IntToHexString(Int64 x, int stellen)
        {
            return Conv.IntToHexString(x, stellen, "0x");
        }

        public class StringListCrLf : List<string>
        {
            public string Prefix { get; set;}

            public new void Add(string s)
            {
                // The prefix applies only through this Add; calls through a List<string> reference
                // bypass the hiding method.
                if(Prefix != null)
                    s = Prefix + s;

                base.Add(s);
            }

            public override string ToString()
            {
                bool first = true;
                StringBuilder strbld = new StringBuilder();
                foreach (string s in this)
                {
                    if (!first)
                        strbld.Append("\r\n");

                    strbld.Append(s);
                    first = false;
                }
                return strbld.ToString();
            }


        }
        public static string IntToString(Int64 x, int stellen, bool fillWithZero)
        {
            string sp;
            if (fillWithZero)
            {
                if( x < 0 )
                    stellen--;

                StringBuilder strB = new StringBuilder();
                for (int i = 0; i < stellen; ++i)
                {
                    strB.Append("0");
                }
                sp = "{0:" + strB.ToString() + "}";
            }
            else
            {
                // Without zero fill the number is right-aligned with spaces to stellen characters.
                sp = "{0," + stellen.ToString() + "}";
            }
            return String.Format(sp, x);
        }

        /// <summary>
        /// Setzt das übergebene Objekt (unbekannt, deshalb auch default als Objekt) auf den reservierten Unknown-Wert,
        /// falls der nicht vorhanden sein sollte, werden alle Werte im Enum durchsucht und der erste besetzte Wert
        /// belegt.
        /// </summary>
        /// <param name="enu">Enum</param>
        /// <param name="def">erster Wert des Enums</param>
        public static object EnumSetUnknownToDefault(object enu, object def)
        {
            // Any value not defined in the enum, including combined flags, is replaced by def.
            if (!Enum.IsDefined(enu.GetType(), enu))
                enu = def;
            
            return enu;
        }

        /// <summary>
        /// Generische Transponier-Funktion für 2Dims-Arrays. 
        /// </summary>
        /// <typeparam name="T">Jede mögliche Klasse, bzw. der Klassen-Datentyp als Generic, bzw. auch
        /// als Variable im Auflterer zu übergeben.</typeparam>
        /// <param name="x">Das zu transponierende Array: Jetziger Aufruf: Muss 2-dimensionaes Array sein.</param>
        /// <returns>Das transponierte Array x' (x-Strich): Jetziger Aufruf: Muss 2-dimensionaes Array sein.</returns>
        public static T[,] Arr2DTranspose<T>(T[,] x)
        {
            int colsCnt = x.GetLength(1);
            int rowsCnt = x.GetLength(0);
            // Rows and columns swap; an m×n array becomes n×m.
            T[,] xT = new T[colsCnt, rowsCnt];

            for (int i = 0; i < colsCnt; ++i)
            {
                for (int j = 0; j < rowsCnt; ++j)
                {
                    xT[i, j] = x[j, i];
                }
            }

            return xT;
        }
    }

}
