using Brirebex.Core.Services;

// Prints the capture quality report for the capture folder named on the command line.
if (args.Length != 1)
{
    Console.Error.WriteLine("usage: dotnet run --project examples/CaptureReport -- <capture folder>");
    return 1;
}

Console.Write(CaptureFixtureAnalyzer.AnalyzeDirectory(args[0]).ToText());
return 0;
