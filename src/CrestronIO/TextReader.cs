using System;

namespace Crestron.SimplSharp.CrestronIO
{
    /// <summary>
    /// Enclosing TextReader Class for System.IO.TextReader.
    /// </summary>
    internal class SystemTextReader : System.IO.TextReader
    {
        // Instance of Internal TextReader Object
        public TextReader _textReader;

        /// <summary>
        /// TextReader Constructor.
        /// </summary>
        public SystemTextReader(TextReader reader): base ()
        {
            _textReader = reader;
        }

        protected override void Dispose(bool disposing)
        {
            _textReader._dispose(disposing);
        }

        /// <summary>
        /// Peek method.
        /// </summary>
        /// <returns>int Type value.</returns>
        public override int Peek()
        {
            return _textReader.Peek();
        }

        /// <summary>
        /// Read method.
        /// </summary>
        /// <returns>int Type value.</returns>
        public override int Read()
        {
            return _textReader.Read();
        }

        /// <summary>
        /// Read method.
        /// </summary>
        /// <param name="buffer">Char Array Type character value.</param>
        /// <param name="index">Int Type index value.</param>
        /// <param name="count">Int Type count value.</param>
        /// <returns></returns>
        public override int Read(char[] buffer, int index, int count)
        {
            return _textReader.Read(buffer, index, count);
        }

        /// <summary>
        /// ReadBlock method.
        /// </summary>
        /// <param name="buffer">Array Of chars Type character value.</param>
        /// <param name="index">Int Type index value.</param>
        /// <param name="count">Int Type count value.</param>
        /// <returns></returns>
        public override int ReadBlock(char[] buffer, int index, int count) {
            return _textReader.ReadBlock(buffer, index, count);
        }

        /// <summary>
        /// ReadLine method.
        /// </summary>
        /// <returns>String Type value.</returns>
        public override string ReadLine()
        {
            return _textReader.ReadLine();
        }

        /// <summary>
        /// ReadToEnd method.
        /// </summary>
        /// <returns>String Type value.</returns>
        public override string ReadToEnd()
        {
            return _textReader.ReadToEnd();
        }
    }

    /// <summary>
    /// Crestron.SimplSharp.CrestronIO.TextReader Class.
    /// Counterpart of the .NET CF System.IO.TextReader Abstract Class.
    /// </summary>
    public abstract class TextReader : IDisposable
    { 
        /// <summary>
        /// NullReader Class.
        /// </summary>
        internal sealed class NullReader : TextReader
        {
            internal System.IO.TextReader _nullReader = System.IO.TextReader.Null;

            internal NullReader() : base() { }

            ~NullReader() { Dispose(false); }

            internal override object InternalObject
            {
                get { return _nullReader; }
            }

            protected override void Dispose(bool disposing)
            {
                _nullReader.Dispose();
            }

            /// <summary>
            /// Peek method.
            /// </summary>
            /// <returns>Int Type value.</returns>
            public override int Peek()
            {
                return _nullReader.Peek();
            }

            /// <summary>
            /// Read method.
            /// </summary>
            /// <returns>Int Type value.</returns>
            public override int Read()
            {
                return _nullReader.Read();
            }

            /// <summary>
            /// Read method.
            /// </summary>
            /// <param name="buffer">Array Of Character buffer value.</param>
            /// <param name="index">Index value points to the location of null value in the buffer.</param>
            /// <param name="count">Null Reads the number of times.</param>
            /// <returns>Int value.</returns>
            public override int Read(char[] buffer, int index, int count)
            {
                return _nullReader.Read(buffer, index, count);
            }

            /// <summary>
            /// ReadBlock.
            /// </summary>
            /// <param name="buffer">Array Of Character buffer value.</param>
            /// <param name="index">Index value points to the location of null value in the buffer.</param>
            /// <param name="count">Null Reads the number of times.</param>
            /// <returns>Int value.</returns>
            public override int ReadBlock(char[] buffer, int index, int count)
            {
                return _nullReader.ReadBlock(buffer, index, count);
            }

            /// <summary>
            /// ReadLine method.
            /// </summary>
            /// <returns>String value.</returns>
            public override string ReadLine()
            {
                return _nullReader.ReadLine();
            }

            /// <summary>
            /// ReadToEnd method.
            /// </summary>
            /// <returns>String value.</returns>
            public override string ReadToEnd()
            {
                return _nullReader.ReadToEnd();
            }
        }

        /// <summary>
        /// Null Equal To System.IO.TextReader.Null.
        /// </summary>       
        public static readonly TextReader Null = new NullReader();

        /// <summary>
        /// TextReader Constructor.
        /// </summary>
        protected TextReader() { }

        protected abstract void Dispose(bool disposing);

        internal virtual object InternalObject
        {
            get { return null; }
        }

        internal virtual System.IO.TextReader InternalReader
        {
            get
            {
                var reader = InternalObject as System.IO.TextReader;

                if (reader == null)
                    reader = new SystemTextReader(this);

                return reader;
            }
        }

        /// <summary>
        /// Close method.
        /// </summary>
        public virtual void Close()
        {
            Dispose(true);        
        }



        /// <summary>
        /// Dispose method.
        /// </summary>
        public void Dispose()
        {
            Close();
            GC.SuppressFinalize(this);
        }

        internal void _dispose(bool disposing)
        {
            Dispose(disposing);
        }

        /// <summary>
        /// Peek method.
        /// </summary>
        /// <returns>Int Type value.</returns>
        public abstract int Peek();

        /// <summary>
        /// Read method.
        /// </summary>
        /// <returns>Int Type value.</returns>
        public abstract int Read();

        /// <summary>
        /// Read method.
        /// </summary>
        /// <param name="buffer">Array Of Character buffer value.</param>
        /// <param name="index">Index value points to the location of null value in the buffer.</param>
        /// <param name="count">Null Reads the number of times.</param>
        /// <returns>Int value.</returns>
        public abstract int Read(char[] buffer, int index, int count);

        /// <summary>
        /// ReadBlock.
        /// </summary>
        /// <param name="buffer">Array Of Character buffer value.</param>
        /// <param name="index">Index value points to the location of null value in the buffer.</param>
        /// <param name="count">Null Reads the number of times.</param>
        /// <returns>Int value.</returns>
        public abstract int ReadBlock(char[] buffer, int index, int count);

        /// <summary>
        /// ReadLine method.
        /// </summary>
        /// <returns>String value.</returns>
        public abstract string ReadLine();

        /// <summary>
        /// ReadToEnd method.
        /// </summary>
        /// <returns>String value.</returns>
        public abstract string ReadToEnd();

         
        internal static TextReader Synchronized(TextReader reader)
        {
            throw new NotImplementedException("Synchronized TextReader is not implemented."); 
        }
    }
}
