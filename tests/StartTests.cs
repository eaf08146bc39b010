using System.IO;
using Xunit;

/// <summary>
/// The start: the host example reads commands and plays them.
/// </summary>
public class StartTests : HostTest
{
    [Fact]
    public void CommandsPlaceATableAndSaveIt()
    {
        Start(1);
        Host.Run(new StringReader("# place a table\nclick ToggleToolbox\nclick Item Table\ntouch 0 960 300\nrelease 0\ntouch 0 960 300\nrelease 0\npress Save\n"));
        NoException();
        string saved = File.ReadAllText(Path.Combine(Folder, "configurateur.json"));
        Assert.Contains("\"prefabName\": \"Table\"", saved);
        Assert.Contains("\"filepath\": \"Table/Table\"", saved);
    }
}
