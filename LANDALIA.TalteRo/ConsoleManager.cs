using System;

namespace LANDALIA.TalteRo
{
    /// <summary>
    /// A utility to simpilfy interaction with the console.
    /// The class functions as a wrapper around <see cref="System.Console"/> 
    /// providers simpler methods to change the output colors and 
    /// write to the console.
    /// </summary>
    public class ConsoleManager
    {
        #region Fields
        /// <summary>
        /// The lock object used when writing to the <see cref="Console"/>.
        /// </summary>
        private static readonly object WriteLock = new object();

        /// <summary>
        /// The lock object used when reading from the <see cref="Console"/>.
        /// </summary>
        private static readonly object ReadLock = new object();

        /// <summary>
        /// Initializes a new static <see cref="ConsoleManager"/> with
        /// <see cref="ConsoleManager.Enabled"/> set to false.
        /// </summary>
        private static readonly ConsoleManager empty = new ConsoleManager(false);

        /// <summary>
        /// Enables and disables the console
        /// </summary>
        private bool enabled = true;

        /// <summary>
        /// Backing field for the <see cref="ForegroundColor"/> property.
        /// </summary>
        private ConsoleColor foregroundColor;

        /// <summary>
        /// Backing field for the <see cref="BackgroundColor"/> property.
        /// </summary>
        private ConsoleColor backgroundColor;

        /// <summary>
        /// Backing field for <see cref="ErrorForegroundColor"/> property.
        /// </summary>
        private ConsoleColor errorForegroundColor;

        /// <summary>
        /// Backing field for <see cref="ErrorBackgroundColor"/> property.
        /// </summary>
        private ConsoleColor errorBackgroundColor;

        /// <summary>
        /// Backing field for <see cref="IndentLevel"/> property.
        /// </summary>
        private byte indentLevel;

        /// <summary>
        /// Backing fiels for the <see cref="IndentSize"/> property.
        /// </summary>
        private byte indentSize;
        #endregion

        #region Constructors

        /// <summary>
        /// Used only for the shared Empty instance. It keeps the normal default colours but starts
        /// disabled, so every write returns at once and reads return empty values.
        /// </summary>
        private ConsoleManager(bool enabled)
            : this(
                 System.Console.ForegroundColor,
                 System.Console.BackgroundColor,
                 ConsoleColor.Red,
                 System.Console.BackgroundColor)
        {
            // Set after the chained constructor runs, so this overrides the field's initial value
            // of true.
            this.enabled = enabled;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConsoleManager"/> class.
        /// </summary>
        public ConsoleManager()
            : this(
                 System.Console.ForegroundColor,
                 System.Console.BackgroundColor,
                 ConsoleColor.Red,
                 System.Console.BackgroundColor)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConsoleManager"/> class
        /// with the specified parameter being the default colors.
        /// </summary>
        /// <param name="defaultForegroundColor">The default color of the console foreground.</param>
        /// <param name="defaultBackgroundColor">The default color of the console background.</param>
        /// <param name="defaultErrorForegroundColor">The default color of the error console foreground.</param>
        /// <param name="defaultErrorBackgroundColor">The default color of the error console background.</param>
        public ConsoleManager(
            ConsoleColor defaultForegroundColor,
            ConsoleColor defaultBackgroundColor,
            ConsoleColor defaultErrorForegroundColor,
            ConsoleColor defaultErrorBackgroundColor)
        {
            // Colours are only stored here. The console itself changes only for the length of each
            // write.
            this.ForegroundColor = defaultForegroundColor;
            this.BackgroundColor = defaultBackgroundColor;
            this.ErrorForegroundColor = defaultErrorForegroundColor;
            this.ErrorBackgroundColor = defaultErrorBackgroundColor;
            this.IndentLevel = 0;
            // Each indented line starts with two spaces by default.
            this.IndentSize = 2;
        }
        #endregion // Constructors

        #region Properties

        /// <summary>
        /// Gets the static <see cref="ConsoleManager"/> instance.
        /// </summary>
        /// <value>
        /// The <see cref="ConsoleManager.Empty"/> is a <see cref="ConsoleManager"/>
        /// where <see cref="ConsoleManager.Enabled"/> is set to false.
        /// </value>
        public static ConsoleManager Empty
        {
            // One instance shared by the whole process. Callers that pass Empty get a manager that
            // writes nothing and reads nothing.
            get { return empty; }
        }

        /// <summary>
        /// Gets or sets the foreground console color.
        /// </summary>
        /// <value>The foreground console color.</value>
        public ConsoleColor ForegroundColor
        {
            get { return this.foregroundColor; }
            set { this.foregroundColor = value; }
        }

        /// <summary>
        /// Gets or sets the background color.
        /// </summary>
        /// <value>The background console color.</value>
        public ConsoleColor BackgroundColor
        {
            get { return this.backgroundColor; }
            set { this.backgroundColor = value; }
        }

        /// <summary>
        /// Gets or sets the error foreground console color.
        /// </summary>
        /// <value>The error foreground console color.</value>
        public ConsoleColor ErrorForegroundColor
        {
            get { return this.errorForegroundColor; }
            set { this.errorForegroundColor = value; }
        }

        /// <summary>
        /// Gets or sets the error background color.
        /// </summary>
        /// <value>The error background console color.</value>
        public ConsoleColor ErrorBackgroundColor
        {
            get { return this.errorBackgroundColor; }
            set { this.errorBackgroundColor = value; }
        }

        /// <summary>
        /// Gets or sets the indent level. 
        /// </summary>
        /// <value>The indentation level, or zero if there is 
        /// zero indentation.</value>
        public byte IndentLevel
        {
            get { return this.indentLevel; }
            set { this.indentLevel = value; }
        }

        /// <summary>
        /// Gets or sets the indent size.
        /// </summary>
        /// <value>The size of the indent where each 
        /// <see cref="IndentLevel"/> increase is this value.</value>
        public byte IndentSize
        {
            get { return this.indentSize; }
            set { this.indentSize = value; }
        }
        #endregion

        #region Indent Methods
        /// <summary>
        /// Indents subsequent writing by one indentation.
        /// </summary>
        /// <returns>The indentation level.</returns>
        /// <seealso cref="Outdent"/>
        public byte Indent()
        {
            // IndentLevel is a byte, so incrementing past 255 wraps to 0 without an exception.
            this.IndentLevel++;
            return this.IndentLevel;
        }

        /// <summary>
        /// Outdents subsequent writing by one indentation.
        /// </summary>
        /// <returns>The indentation level.</returns>
        /// <seealso cref="Indent"/>
        public byte Outdent()
        {
            // The guard stops a byte underflow. Outdenting at level 0 leaves the level at 0
            // instead of wrapping to 255.
            if (this.IndentLevel > 0) 
            {
                this.IndentLevel--;
            }

            return this.IndentLevel;
        }

        #endregion
        
        #region Write Methods
        /// <summary>
        /// Writes the specified message to the current console.
        /// </summary>
        /// <param name="message">
        /// The message to write, if the message is not indented
        /// with the white-space specified in the format string
        /// then the <see cref="ConsoleManager"/> will use the 
        /// <see cref="ConsoleManager.IndentLevel"/> to determine 
        /// what the indention should be and indent the message
        /// automatically.
        /// </param>
        /// <param name="args">An object array that contains zero or more objects to format.</param>
        public void Write(string message, params object[] args)
        {
            this.Write(message, this.ForegroundColor, this.BackgroundColor, args);
        }

        /// <summary>
        /// Writes the specified message to the current console
        /// with the specified console colors.
        /// </summary>
        /// <param name="message">
        /// The message to write, if the message is not indented
        /// with the white-space specified in the format string
        /// then the <see cref="ConsoleManager"/> will use the 
        /// <see cref="ConsoleManager.IndentLevel"/> to determine 
        /// what the indention should be and indent the message
        /// automatically.
        /// </param>
        /// <param name="foregroundColor">The foreground color to use.</param>
        /// <param name="args">An object array that contains zero or more objects to format.</param>
        public void Write(string message, ConsoleColor foregroundColor, params object[] args)
        {
            this.Write(message, foregroundColor, this.BackgroundColor, args);
        }

        /// <summary>
        /// Writes the specified message to the current console
        /// with the specified console colors.  The original console colors
        /// are restored after writing the message.
        /// </summary>
        /// <param name="message">
        /// The message to write, if the message is not indented
        /// with the white-space specified in the format string
        /// then the <see cref="ConsoleManager"/> will use the 
        /// <see cref="ConsoleManager.IndentLevel"/> to determine 
        /// what the indention should be and indent the message
        /// automatically.
        /// </param>
        /// <param name="foregroundColor">The foreground color to write using.</param>
        /// <param name="backgroundColor">The background color to write using.</param>
        /// <param name="args">An object array that contains zero or more objects to format.</param>
        public void Write(
            string message,
            ConsoleColor foregroundColor,
            ConsoleColor backgroundColor,
            params object[] args)
        {
            // When disabled, nothing is written and the console colours stay untouched.
            if (!this.enabled)
            {
                return;
            }

            // Store the current colors
            ConsoleColor currForegroundColor;
            ConsoleColor currBackgroundColor;

            // Capturing, changing and restoring the colours all happen under one static lock. Two
            // managers writing at once therefore cannot leave the console in each other's colours.
            lock (WriteLock)
            {
                currForegroundColor = System.Console.ForegroundColor;
                currBackgroundColor = System.Console.BackgroundColor;

                System.Console.ForegroundColor = foregroundColor;
                System.Console.BackgroundColor = backgroundColor;

                // Each level adds IndentSize spaces. For example, level 3 with size 2 gives a
                // six-space prefix.
                if (this.IndentLevel > 0)
                {
                    message = new string(' ', this.IndentSize * this.IndentLevel) + message;
                }

                // With no arguments the message is written as plain text, so braces need no
                // escaping. The finally block restores the colours even when formatting throws.
                try
                {
                    if (args == null || args.Length == 0)
                    {
                        System.Console.Write(message);
                    }
                    else
                    {
                        System.Console.Write(message, args);
                    }
                }
                finally
                {
                    System.Console.ForegroundColor = currForegroundColor;
                    System.Console.BackgroundColor = currBackgroundColor;
                }
            }
        }

        /// <summary>
        /// Writes a blank line to the console.
        /// </summary>
        public void WriteLine()
        {
            // Goes through the full overload, so a blank line also takes the indent prefix.
            this.WriteLine(string.Empty, this.ForegroundColor, this.BackgroundColor);
        }

        /// <summary>
        /// Writes the specified message to the current console and marks the end
        /// of the line.
        /// </summary>
        /// <param name="message">
        /// The message to write, if the message is not indented
        /// with the white-space specified in the format string
        /// then the <see cref="ConsoleManager"/> will use the 
        /// <see cref="ConsoleManager.IndentLevel"/> to determine 
        /// what the indention should be and indent the message
        /// automatically.
        /// </param>
        /// <param name="args">An object array that contains zero or more objects to format.</param>
        public void WriteLine(string message, params object[] args)
        {
            this.WriteLine(message, this.ForegroundColor, this.BackgroundColor, args);
        }

        /// <summary>
        /// Writes the specified message to the current console and marks the end
        /// of the line with the specified console colors.
        /// </summary>
        /// <param name="message">
        /// The message to write, if the message is not indented
        /// with the white-space specified in the format string
        /// then the <see cref="ConsoleManager"/> will use the 
        /// <see cref="ConsoleManager.IndentLevel"/> to determine 
        /// what the indention should be and indent the message
        /// automatically.
        /// </param>
        /// <param name="foregroundColor">The foreground color to use.</param>
        /// <param name="args">An object array that contains zero or more objects to format.</param>
        public void WriteLine(string message, ConsoleColor foregroundColor, params object[] args)
        {
            this.WriteLine(message, foregroundColor, this.BackgroundColor, args);
        }

        /// <summary>
        /// Writes the specified message to the current console and marks the end
        /// of the line with the specified console colors.  The original console colors
        /// are restored after writing the message.
        /// </summary>
        /// <param name="message">
        /// The message to write, if the message is not indented
        /// with the white-space specified in the format string
        /// then the <see cref="ConsoleManager"/> will use the 
        /// <see cref="ConsoleManager.IndentLevel"/> to determine 
        /// what the indention should be and indent the message
        /// automatically.
        /// </param>
        /// <param name="foregroundColor">The foreground color to write using.</param>
        /// <param name="backgroundColor">The background color to write using.</param>
        /// <param name="args">An object array that contains zero or more objects to format.</param>
        public void WriteLine(
            string message,
            ConsoleColor foregroundColor,
            ConsoleColor backgroundColor,
            params object[] args)
        {
            // When disabled, nothing is written, including the line break.
            if (!this.enabled)
            {
                return;
            }

            // Store the current colors
            ConsoleColor currForegroundColor;
            ConsoleColor currBackgroundColor;

            // Shares WriteLock with Write and WriteError, so coloured output from all three never
            // interleaves colour changes.
            lock (WriteLock)
            {
                currForegroundColor = System.Console.ForegroundColor;
                currBackgroundColor = System.Console.BackgroundColor;

                System.Console.ForegroundColor = foregroundColor;
                System.Console.BackgroundColor = backgroundColor;

                if (this.IndentLevel > 0)
                {
                    message = new string(' ', this.IndentSize * this.IndentLevel) + message;
                }

                // With no arguments the message is written as plain text. Braces then need no
                // escaping. The finally block restores the colours even when formatting throws.
                try
                {
                    if (args == null || args.Length == 0)
                    {
                        System.Console.WriteLine(message);
                    }
                    else
                    {
                        System.Console.WriteLine(message, args);
                    }
                }
                finally
                {
                    System.Console.ForegroundColor = currForegroundColor;
                    System.Console.BackgroundColor = currBackgroundColor;
                }
            }
        }
        #endregion // Write Methods

        #region WriteError Methods

        /// <summary>
        /// Writes the specified message to the current console's  
        /// error stream and marks the end of the line.
        /// </summary>
        /// <param name="message">
        /// The message to write, if the message is not indented
        /// with the white-space specified in the format string
        /// then the <see cref="ConsoleManager"/> will use the 
        /// <see cref="ConsoleManager.IndentLevel"/> to determine 
        /// what the indention should be and indent the message
        /// automatically.
        /// </param>
        /// <param name="args">An object array that contains zero or more objects to format.</param>
        public void WriteError(string message, params object[] args)
        {
            this.WriteError(message, this.ErrorForegroundColor, this.ErrorBackgroundColor, args);
        }

        /// <summary>
        /// Writes the specified message to the current console and marks the end
        /// of the line with the specified console colors.
        /// </summary>
        /// <param name="message">
        /// The message to write, if the message is not indented
        /// with the white-space specified in the format string
        /// then the <see cref="ConsoleManager"/> will use the 
        /// <see cref="ConsoleManager.IndentLevel"/> to determine 
        /// what the indention should be and indent the message
        /// automatically.
        /// </param>
        /// <param name="foregroundColor">The error foreground color to use.</param>
        /// <param name="args">An object array that contains zero or more objects to format.</param>
        public void WriteError(string message, ConsoleColor foregroundColor, params object[] args)
        {
            this.WriteError(message, foregroundColor, this.ErrorBackgroundColor, args);
        }

        /// <summary>
        /// Writes the specified message to the current console and marks the end
        /// of the line with the specified console colors.  The original console
        /// colors are restored after writing the message.
        /// </summary>
        /// <param name="message">
        /// The message to write, if the message is not indented
        /// with the white-space specified in the format string
        /// then the <see cref="ConsoleManager"/> will use the 
        /// <see cref="ConsoleManager.IndentLevel"/> to determine 
        /// what the indention should be and indent the message
        /// automatically.
        /// </param>
        /// <param name="foregroundColor">The error foreground color to write using.</param>
        /// <param name="backgroundColor">The error background color to write using.</param>
        /// <param name="args">An object array that contains zero or more objects to format.</param>
        public void WriteError(
            string message,
            ConsoleColor foregroundColor,
            ConsoleColor backgroundColor,
            params object[] args)
        {
            // When disabled, nothing is written and the console colours stay untouched.
            if (!this.enabled)
            {
                return;
            }

            // Store the current colors
            ConsoleColor currForegroundColor;
            ConsoleColor currBackgroundColor;

            // Error text goes to the error stream, but the colours are still set through Console.
            // That relies on both streams sharing the same console window.
            lock (WriteLock)
            {
                currForegroundColor = System.Console.ForegroundColor;
                currBackgroundColor = System.Console.BackgroundColor;

                System.Console.ForegroundColor = foregroundColor;
                System.Console.BackgroundColor = backgroundColor;

                if (this.IndentLevel > 0)
                {
                    message = new string(' ', this.IndentSize * this.IndentLevel) + message;
                }

                // The finally block restores the original colours even when writing to the error
                // stream throws.
                try
                {
                    try
                    {
                        System.Console.Error.WriteLine(message, args);
                    }
                    catch (FormatException)
                    {
                        // A message that fails as a format string, such as one with unmatched
                        // braces, is written as plain text instead.
                        System.Console.Error.WriteLine(message);
                    }
                }
                finally
                {
                    System.Console.ForegroundColor = currForegroundColor;
                    System.Console.BackgroundColor = currBackgroundColor;
                }
            }
        }
        #endregion // WriteError Methods

        #region ReadKey Methods

        /// <summary>
        /// Obtains the next character or function key pressed by the user.
        /// The pressed key is displayed in the console window. 
        /// <see cref="Console.KeyAvailable"/> specifies if input
        /// characters are available. Use <see cref="ReadKey(bool)"/>
        /// to read input characters if they are available. 
        /// </summary>
        /// <returns>A <see cref="ConsoleKeyInfo"/> object that
        /// describes the <see cref="ConsoleKey"/> constant
        /// and Unicode character, if any, that corresponds
        /// to the pressed console key. The <see cref="ConsoleKeyInfo"/>
        /// object alos describes whether the <see cref="ConsoleKey.SHIFT"/>,
        /// <see cref="ConsoleKey.ALT"/>, or <see cref="ConsoleKey.CONTROL"/>
        /// modifier keys was pressed or not.</returns>
        public ConsoleKeyInfo ReadKey()
        {
            return this.ReadKey(false);
        }

        /// <summary>
        /// Obtains the next character or function key pressed by the user.
        /// The pressed key is optionally displayed in the console window.
        /// </summary>
        /// <param name="intercept">
        /// Determines whether to display the pressed key in the console window. 
        /// true to not display the pressed key; otherwise, false.
        /// </param>
        /// <returns>A <see cref="ConsoleKeyInfo"/> object that
        /// describes the <see cref="ConsoleKey"/> constant
        /// and Unicode character, if any, that corresponds
        /// to the pressed console key. The <see cref="ConsoleKeyInfo"/>
        /// object alos describes whether the <see cref="ConsoleKey.SHIFT"/>,
        /// <see cref="ConsoleKey.ALT"/>, or <see cref="ConsoleKey.CONTROL"/>
        /// modifier keys was pressed or not.</returns>
        public ConsoleKeyInfo ReadKey(bool intercept)
        {
            // A disabled manager returns a default ConsoleKeyInfo without blocking for input.
            if (!this.enabled)
            {
                return new ConsoleKeyInfo();
            }

            // ReadLock is separate from WriteLock, so a blocked read does not stop other threads
            // from writing.
            lock (ReadLock)
            {
                return System.Console.ReadKey(intercept);
            }
        }

        /// <summary>
        /// Reads the next line of characters from the standard input
        /// stream.
        /// </summary>
        /// <returns>
        /// The next line of characters from the input stream,
        /// or null if no more lines are available, or
        /// <see cref="String.Empty"/> if the console is disabled.
        /// </returns>
        public string ReadLine()
        {
            // A disabled manager returns an empty string, not null. Callers can tell this apart
            // from end of input, which returns null.
            if (!this.enabled)
            {
                return string.Empty;
            }

            lock (ReadLock)
            {
                return System.Console.ReadLine();
            }
        }
        #endregion // ReadKey Method
    }
}
