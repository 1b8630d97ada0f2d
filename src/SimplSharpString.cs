using System;
using System.Text;

namespace Crestron.SimplSharp
{
    /// <summary>
    /// This class creates a C# string object used in place of the native C# string object because SIMPL# only supports ASCII strings up to 128 bytes.  Use this string class to provide backward compatibility.
    /// </summary> 
    /// <remarks>
    /// You can retain support backward support and also create strings that can handle Unicode and or easily be expanded beyond 128 bytes as shown in the example below.
    ///
    /// The maximum SIMPL+ string size is represented by the constant in your code.
    /// Make sure to change all instances of 512 in both the source and header to the appropriate size. smaller strings may be used, at the expense of memory overhead.  There is
    /// no benefit to making a string larger than a multiple of two.
    /// 
    ///  public SimplSharpString Script;
    ///  public SimplSharpString Script2;
    /// 
    /// CTOR ICallTestScriptNoXML
    ///  _callback.Script = new SimplSharpString("/common/bin/firmware/AV2_3.4.1.bin", CrestronStringEncoding.eEncodingUnicode);
    ///  _callback.Script2 = new SimplSharpString("/common/bin/firmware/AV2_3.4.9.bin", CrestronStringEncoding.eEncodingUTF8);
    ///  
    ///  
    /// TestFtp1.txt    
    /// Script = /common/bin/firmware/AV2_3.4.1.bin
    /// Script2 = /common/bin/Firmware/AV2_3.4.9.bin
    /// 
    /// This text is stored in unicode, and the read procedure will detect the character encoding type rather than being told.  This other string type can support Unicode and arbitrary length.
    /// 
    /// Strings up to 128 bytes are interoperable between the two different implementations of strings because the underlying representation is the same for strings less than 128 bytes.
    /// When a string longer than 128 bytes is supplied as a parameter to SIMPL+, it will be truncated when it is converted to a SIMPL+ string variable or parameter -- this is known as interoperating.
    /// 
    ///
    /// </remarks> 
    public class SimplSharpString
    {
        /// <summary>
        /// The actual System.Text.StringBuilder object that is wrapped by these class constructs.
        /// </summary>
        public StringBuilder StringBuilderObject { get; set; }

        /// <summary>
        /// the character encoding type of the actual System.Text.StringBuilder object being wrapped by these constructs.
        /// </summary>
        public CrestronStringEncoding StringEncoding { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public SimplSharpString()
        {
            StringBuilderObject = new StringBuilder(128);
            StringEncoding = CrestronStringEncoding.eEncodingASCII;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="stringValue">The string to populate the object with. Default encding type is ASCII</param>
        public SimplSharpString(string stringValue)
            : this(stringValue, CrestronStringEncoding.eEncodingASCII)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="stringValue">The string to populate the object with</param>
        /// <param name="encoding">The character encoding type</param>
        /// <example>Use the code below to handle Unicode scripts and string longer than 128. emaIt is possible to use the string type SimplSharpString and the System.String class interchangeably.  The example below describes a file path in the parameter of the constructor. Hovering the cursor over the class containing StringBuilderObject will pop up a tip emdefinition. emaStringBuilderObject.Length = 0; SimplSharpString.StringBuilderObject.Append(@"/common/bin/firmware/AV2_3.4.1.bin");</example>
        ///  
        public SimplSharpString(string stringValue, CrestronStringEncoding encoding)
        {
            StringEncoding = encoding;
            if (stringValue.Length == 0) StringBuilderObject = new StringBuilder(128);
            else StringBuilderObject = new StringBuilder(stringValue.Length);
            StringBuilderObject.Append(stringValue);
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="stringObject">The string object to object to populate the object with </param>
        public SimplSharpString(SimplSharpString stringObject)
            : this(stringObject.StringBuilderObject.ToString(), stringObject.StringEncoding)
        {
        }
        private SimplSharpString(params SimplSharpString[] SSPStrings)
        {
            if (SSPStrings.Length == 0) throw new ArgumentOutOfRangeException();
            StringEncoding = SSPStrings[0].StringEncoding;
            StringBuilderObject = new System.Text.StringBuilder(SSPStrings[0].StringBuilderObject.ToString());
            if (SSPStrings.Length > 1)
            {
                for (int i = 1; i < SSPStrings.Length; i++)
                {
                    SimplSharpString toAppend = SSPStrings[i];
                    StringBuilderObject.Append(toAppend.StringBuilderObject.ToString());
                }
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="stringBuilder">The StringBuilder object to object to populate the object with</param>
        /// <param name="stringEncoding">The character encoding type</param>
        private SimplSharpString(StringBuilder stringBuilder, CrestronStringEncoding stringEncoding)
        {
            StringEncoding = stringEncoding;
            StringBuilderObject = new System.Text.StringBuilder(stringBuilder.ToString());
        }

        /// <summary>
        /// ToString() overload used to get the info - ToString function
        /// </summary>
        /// <returns>String representation of the string</returns>
        public override string ToString()
        {
            return StringBuilderObject.ToString();
        }

        /// <summary>
        /// Updates the string to 'newStringValue'
        /// </summary>
        /// <param name="newStringValue">The new string value</param>
        public void UpdateValue(string newStringValue)
        {
            StringBuilderObject.Length = 0;
            StringBuilderObject.Append(newStringValue);
        }

        /// <summary>
        /// Appends 'newStringValue' to the string
        /// </summary>
        /// <param name="newStringValue">The new string value to append</param>
        public void AppendToString(string newStringValue)
        {
            StringBuilderObject.Append(newStringValue);
        }

        /// <summary>
        /// SimplSharpString class overload
        /// </summary>
        /// <param name="tempString">temp string value</param>
        /// <returns>A new SSP string</returns>
        /// <example>This example shows a string added to an existing one.  The variable tempString = "a string value" 
        /// SimplSharpString mySSPString = tempString;
        ///  Either a String or SimplSharpString type can be assigned to an SSPString.  There is no need to use the "ToString()" method in this case, however it is supported.  In the case that you are assigning from an SSPString to a .NET String then use myString.ToString().
        /// </example>
        public static implicit operator SimplSharpString(string tempString)
        {
            return new SimplSharpString(tempString);
        }

        /// <summary>
        /// SimplSharpstring class overload.  
        /// </summary>
        /// <param name="string1">first string</param>
        /// <param name="string2">second string</param>
        /// <returns>A new SSP string</returns>
        /// <example>This example shows a string added to an existing one.  The variable tempString = "a string value" 
        /// Script.StringBuilderObject.Append(tempString);
        ///
        ///  Either a String or SimplSharpString type can be assigned to an SSPString.  There is no need to use the "ToString()" method in this case, however it is supported.  In the case that you are assigning from an SSPString to a .NET String then use myString.ToString().
        /// </example>
        public static SimplSharpString operator +(SimplSharpString string1, SimplSharpString string2)
        {
            if (string1.StringEncoding == string2.StringEncoding)
                return new SimplSharpString(string1, string2);
            else
                throw new Exception("Incompatible String Encoding Types");
        }
    }
}
