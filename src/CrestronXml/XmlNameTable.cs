using System;

namespace Crestron.SimplSharp.CrestronXml
{
    internal class XmlNameTableImpl : XmlNameTable
    {
        internal XmlNameTableImpl(System.Xml.XmlNameTable table)
        {
            _nametable = table;
        }

        /// <summary>
        /// When overridden in a derived class, gets the atomized string containing the same characters as the specified string.
        /// </summary>
        /// <param name="array">String to atomize.</param>
        /// <returns>
        /// The string containing the same characters as array. 
        /// </returns>
        public override string? Add(string array)
        {
            try
            {
                return _nametable.Add(array);
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to add to the XmlNameTable");
            }
        }

        /// <summary>
        /// When overridden in a derived class, atomizes a string.
        /// </summary>
        /// <param name="array">Character array containing the string to atomize.</param>
        /// <param name="offset">Zero based start index of the string within the array. The index is zero based.</param>
        /// <param name="length">Number of characters in the string.</param>
        /// <returns>
        /// The string containing the same characters as specified by array, offset, and length.
        /// </returns>
        public override string? Add(char[] array, int offset, int length)
        {
            try
            {
                return _nametable.Add(array, offset, length);
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to add to the XmlNameTable");
            }
        }

        /// <summary>
        /// When overridden in a derived class, looks up an atomized string.
        /// </summary>
        /// <param name="array">String to look up.</param>
        /// <returns>
        /// The string, if the string is atomized; otherwise null.
        /// </returns>
        public override string? Get(string array)
        {
            try
            {
                return _nametable.Get(array);
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to get atomized string from the XmlNameTable");
            }
        }

        /// <summary>
        /// When overridden in a derived class, looks up an atomized string that matches the characters specified in the Char array.
        /// </summary>
        /// <param name="array">Character array containing the string to look up.</param>
        /// <param name="offset">Zero based start index of the string within the array.</param>
        /// <param name="length">Number of characters in the string.</param>
        /// <returns>
        /// The string to look up, or null if the given string is not atomized.
        /// </returns>
        public override string? Get(char[] array, int offset, int length)
        {
            try
            {
                return _nametable.Get(array, offset, length);
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to get atomized string from the XmlNameTable");
            }
        }
    }

    /// <summary>
    ///  Implements a simple table of atomized string objects.
    /// </summary>
    public sealed class NameTable : XmlNameTable
    {
        internal NameTable(System.Xml.XmlNameTable table)
        {
            _nametable = table;
        }
        /// <summary>
        /// Creates a new instance of an NameTable with a default initial capacity. 
        /// </summary>
        public NameTable()
        {
            _nametable = new System.Xml.NameTable();
        }

        /// <summary>
        /// When overridden in a derived class, gets the atomized string containing the same characters as the specified string.
        /// </summary>
        /// <param name="array">String to atomize.</param>
        /// <returns>
        /// The string containing the same characters as array. 
        /// </returns>
        public override string? Add(string array)
        {
            try
            {
                return _nametable.Add(array);
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to add to the XmlNameTable");
            }
        }

        /// <summary>
        /// When overridden in a derived class, atomizes a string.
        /// </summary>
        /// <param name="array">Character array containing the string to atomize.</param>
        /// <param name="offset">Zero based start index of the string within the array. The index is zero based.</param>
        /// <param name="length">Number of characters in the string.</param>
        /// <returns>
        /// The string containing the same characters as specified by array, offset, and length.
        /// </returns>
        override public string? Add(char[] array, int offset, int length)
        {
            try
            {
                return _nametable.Add(array, offset, length);
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to add to the XmlNameTable");
            }
        }

        /// <summary>
        /// When overridden in a derived class, looks up an atomized string.
        /// </summary>
        /// <param name="array">String to look up.</param>
        /// <returns>
        /// The string, if the string is atomized; otherwise null.
        /// </returns>
        public override string? Get(string array)
        {
            try
            {
                return _nametable.Get(array);
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to get atomized string from the XmlNameTable");
            }
        }

        /// <summary>
        /// When overridden in a derived class, looks up an atomized string that matches the characters specified in the Char array.
        /// </summary>
        /// <param name="array">Character array containing the string to look up.</param>
        /// <param name="offset">Zero based start index of the string within the array.</param>
        /// <param name="length">Number of characters in the string.</param>
        /// <returns>
        /// The string to look up, or null if the given string is not atomized.
        /// </returns>
        public override string? Get(char[] array, int offset, int length)
        {
            try
            {
                return _nametable.Get(array, offset, length);
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to get atomized string from the XmlNameTable");
            }
        }
    }
}
