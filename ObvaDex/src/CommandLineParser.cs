/*
 * Parses a getopt-style command line. A config string such as "ab:c" declares one-character
 * options: a letter followed by a colon takes a string argument, and the other letters are flags.
 * Read steps one option letter or one plain argument at a time. It keeps its position in _iarg,
 * the argument index, and _ich, the character within a "-" argument, which is 0 for a plain
 * argument. Read records each option's value in _optionArguments. Slot 0 is never returned,
 * because it holds the program name. ReadToEnd gathers the plain arguments, and HasOption and
 * GetString query the recorded options afterwards.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace ObvaDex
{
	public class CommandLineParser
	{
		[DllImport("Kernel32")]
		static extern int GetLongPathName(string shortPath, StringBuilder longPath, int cchBuffer);

		private const int MAX_PATH = 1024;

		// option types, indexed by option character
		private const int MaxOptionChars = 127;
		/// <summary>
		/// Indexed by character code: null marks an unconfigured option, bool a flag and string an
		/// option taking an argument. Configured characters must therefore have codes below 127.
		/// </summary>
		private Type[] _optionTypes = new Type[MaxOptionChars];

		private string[] _args;
		private int _iarg;
		private int _ich;
		private object[] _optionArguments;
		private string[] _arguments;

		public static CommandLineParser Current = null;
		private static Regex ReCommandLine;

		/// <summary>
		/// Also publishes itself as Current, and reads the process arguments, whose first element
		/// is the program path.
		/// </summary>
		public CommandLineParser(String optionsConfig, bool fReadToEnd)
		{
			Current = this;
			Configure(optionsConfig);
			Reset(Environment.GetCommandLineArgs());
			if (fReadToEnd)
				ReadToEnd();
		}
		public CommandLineParser(CommandLineParser parser, string commandLine, bool fReadToEnd)
		{
			// Shares the same option table array with the other parser. It does not set Current.
			_optionTypes = parser._optionTypes;
			Reset(SplitCommandLine(commandLine));
			if (fReadToEnd)
				ReadToEnd();
		}
		private void Configure(String optionsConfig)
		{
			int n = optionsConfig.Length;
			for (int i = 0; i < n; i++)
			{
				char option = optionsConfig[i];
				Type type = typeof(bool);
				// For example, "ab:c" makes a and c bool flags and b a string option.
				if (i < n - 1 && optionsConfig[i+1] == ':')
				{
					i++;
					type = typeof(string);
				}
				_optionTypes[option] = type;
			}
		}
		private void Reset(string[] args)
		{
			_args = args;
			_iarg = 0;
			_ich = 0;
			_optionArguments = new object[MaxOptionChars];
			_arguments = null;
		}
		public static string[] SplitCommandLine(string commandLine)
		{
			ArrayList args = new ArrayList();
			// Collects every capture of the "Arg" group. When there is no match the result is an
			// empty array.
			if (ReCommandLine == null) ReCommandLine = new RegexCommandLine();
			Match m = ReCommandLine.Match(commandLine);
			if (m.Success)
			{
				Group argGroup = m.Groups["Arg"];
				foreach (Capture capture in argGroup.Captures)
				{
					args.Add(capture.Value);
				}
			}
			return (String[])args.ToArray(typeof(string));
		}
		public void AppendArguments(String commandLine, bool fReadToEnd)
		{
			string[] args = SplitCommandLine(commandLine);
			// When arguments are already held, the first token of the new line is dropped, just as
			// Read skips slot 0 of the initial array.
			int startIndex = (_args == null || _args.Length <= 0) ? 0 : 1;
			AppendArguments(args, startIndex, fReadToEnd);
		}
		public void AppendArguments(String[] args, int startIndex, bool fReadToEnd)
		{
			int n0 = _args.Length;
			int n1 = args.Length - startIndex;
			string[] argv = new String[n0 + n1];
			_args.CopyTo(argv, 0);
			Array.Copy(args, startIndex, argv, n0, n1);
			_args = argv;
			// The index is set one below the first appended argument because Read increments
			// before reading.
			if (_iarg > 0 && _iarg >= n0)
			{
				// reading had passed the last argument: the next Read starts at the first appended one
				_iarg = n0 - 1;
				_ich = 0;
			}
			if (fReadToEnd)
				this.ReadToEnd();
		}
		public bool Read()
		{
			if (_iarg >= _args.Length)
				return false;

			Type type;
			bool more;
			// Still inside a "-" group, so advance past the current option letter. Example "-ac":
			// the second Read finds c and returns here. For a string option, "-ofile" needs no
			// extra step, but "-o file" skips "file" with the extra increment below.
			if (_ich > 0)
			{
				type = OptionType;
				_ich++;
				more = (_ich < _args[_iarg].Length);
				if (type == typeof(bool))
				{
					if (more)
					{
						if (Option >= MaxOptionChars || _optionTypes[Option] == null)
							throw new InvalidOptionException(Option);
						_optionArguments[Option] = OptionArgument;
						return true;	// bool option not last
					}
				}
				else if (!more)
				{
					_iarg++;
				}
			}
			_iarg++;
			if (_iarg >= _args.Length)
				return false;

			String s = _args[_iarg];
			// A lone "-" has length 1 and counts as a plain argument.
			if (s.Length > 1 && s[0] == '-')
			{
				_ich = 1;
				char option = Option;
				if (option != 0)
				{
					if (option <= 0 || option >= MaxOptionChars || _optionTypes[option] == null)
						throw new InvalidOptionException(option);
					// A repeated option overwrites the earlier value, so "-o a -o b" leaves "b".
					_optionArguments[option] = OptionArgument;
				}
			}
			else
			{
				_ich = 0;
			}
			return true;
		}
		
		public char Option
		{
			get { 
				CheckRange();
				// Returns 0 when the current position is a plain argument.
				return _ich != 0 ? _args[_iarg][_ich] : (char)0; 
			}
		}
		private void CheckRange()
		{
			// Slot 0 is the program name, so an index of 0 means Read has not run since Reset.
			if (_iarg == 0)
				throw new InvalidOperationException("Must call CommandLineParser.Read() first");
			if (_iarg >= _args.Length)
				throw new InvalidOperationException("No more arguments");
		}

		public Type OptionType
		{
			get { 
				char option = Option;
				if (option == 0)
					throw new InvalidOperationException("No option is available at this time");
				return _optionTypes[option];
			}
		}
		/// <summary>
		/// Flags yield true. A string option yields the rest of its own argument, or else the next
		/// argument, so both "-ofile" and "-o file" give "file". It throws when neither exists.
		/// </summary>
		public object OptionArgument
		{
			get { 
				Type type = OptionType;
				if (type == typeof(bool))
					return true;
				int i = _ich + 1;
				string s = _args[_iarg];
				if (i >= s.Length && _iarg + 1 >= _args.Length)
					throw new InvalidOptionException(Option, string.Format("Option -{0} needs an argument", Option));
				s = i < s.Length ? s.Substring(i) : _args[_iarg+1];
				return s;
			}
		}
		public class InvalidOptionException : Exception
		{
			public readonly char Option;
			public InvalidOptionException(char option, string message) : base(message) {
				this.Option = option;
			}
			public InvalidOptionException(char option) : this(option, string.Format("Invalid option -{0}", option)) {}
		}

		public string Argument
		{
			get { 
				CheckRange();
				// Null while the current position is an option.
				return _ich > 0 ? null : _args[_iarg];
			}
		}
		public static string GetLongPathName(String path)
		{
			StringBuilder sb = new StringBuilder(MAX_PATH + 1);
			// Expands a short path through the Win32 call and falls back to the input when the
			// call returns 0.
			return GetLongPathName(path, sb, MAX_PATH + 1) != 0 ? sb.ToString() : path;
		}

		// Option access methods

		/// <summary>return an option-argument that is set to object</summary>
		public object GetOptionArgument(char option)
		{
			// Valid codes are 1 to 126. A result of null means the option was not seen.
			if (option <= 0 || option >= MaxOptionChars)
				throw new ArgumentException("Invalid option character to check");
			return _optionArguments[option];
		}
		/// <summary>test whether flag option is set</summary>
		public bool HasOption(char option)
		{
			return (null != GetOptionArgument(option));
		}

		// Normal argument access methods

		public void ReadToEnd()
		{
			// Starts from earlier results, so a second ReadToEnd after AppendArguments adds only
			// the newly read arguments.
			ArrayList list = new ArrayList();
			if (_arguments != null)
				list.AddRange(_arguments);
			try
			{
			while (Read())
			{
				if (Option == 0)
					list.Add(Argument);
			}
			}
			finally
			{
			// kept when an invalid option throws, so that Arguments holds those read before it
			_arguments = (String[])list.ToArray(typeof(string));
			}
		}

		public string[] Arguments
		{
			get {
				// Null until ReadToEnd has run after the last Reset.
				if (_arguments == null)
					throw new InvalidOperationException("Must call CommandLineParser.ReadToEnd() to get Arguments");
				return _arguments; 
			}
		}
		public string GetString(char option, string defaultValue)
		{
			// Only options configured with a colon are accepted. defaultValue is returned when the
			// option was not given.
			if (_optionTypes[option] != typeof(string))
				throw new InvalidOperationException("Option " + option + " is not configured properly");
			object o = _optionArguments[option];
			return (o == null) ? defaultValue : (string)o;
		}
		public string GetString(char option)
		{
			return GetString(option, null);
		}
	}
}
