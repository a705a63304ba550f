using System;
using ObvaDex;
using Xunit;

namespace ObvaDex.Tests
{
	public class CommandLineTests
	{
		[Fact]
		public void Parser_ReadsOptionsAndQuotedArgumentsAndRefusesAnUnknownOption()
		{
			try
			{
				new CommandLineParser("ds", true);	// as StandbyForm.Main (the test host's own arguments may not parse)
			}
			catch (Exception)
			{
			}
			// as a second start forwards its command line
			CommandLineParser cmd = new CommandLineParser(CommandLineParser.Current,
				"AutoDCF.exe -s \"/media/My Card/DCIM\" -d /standby", true);
			Assert.True(cmd.HasOption('s'));
			Assert.True(cmd.HasOption('d'));
			Assert.Equal(new[] { "/media/My Card/DCIM", "/standby" }, cmd.Arguments);

			cmd = new CommandLineParser(CommandLineParser.Current, "AutoDCF.exe /standby", true);
			Assert.False(cmd.HasOption('s'));
			Assert.Equal(new[] { "/standby" }, cmd.Arguments);

			cmd = new CommandLineParser(CommandLineParser.Current, "AutoDCF.exe -d - a.jpg", true);	// a lone dash is an argument
			Assert.Equal(new[] { "-", "a.jpg" }, cmd.Arguments);

			CommandLineParser.InvalidOptionException e = Assert.Throws<CommandLineParser.InvalidOptionException>(
				() => new CommandLineParser(CommandLineParser.Current, "AutoDCF.exe -x a.jpg", true));
			Assert.Equal('x', e.Option);
		}

		[Fact]
		public void AppendArguments_ReadsOnFromTheFirstAppendedArgument()
		{
			CommandLineParser options = new CommandLineParser("ds", false);
			CommandLineParser cmd = new CommandLineParser(options, "AutoDCF.exe -d a.jpg", true);
			cmd.AppendArguments("AutoDCF.exe b.jpg -s c.jpg", true);	// a command line read after the first one
			Assert.True(cmd.HasOption('d'));
			Assert.True(cmd.HasOption('s'));
			Assert.Equal(new[] { "a.jpg", "b.jpg", "c.jpg" }, cmd.Arguments);
		}
	}
}
