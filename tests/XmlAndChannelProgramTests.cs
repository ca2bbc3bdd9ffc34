// Tests of the XML helpers, the channel program list and TWmcSync.
using System.Linq;
using hdhomerun;
using Xunit;

// The tests share environment variables and the registry.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public unsafe class XmlAndChannelProgramTests
{
	[Fact]
	public void NestedFieldsWrittenReadBack()
	{
		TXmlOutput output = new TXmlOutput();
		output.WriteFieldBegin("<Program>");
		output.WriteField("<Name>KABC</Name>");
		output.WriteFieldEnd("</Program>");
		string xml = output.OutputToString();
		// Each nested field is indented by one tab, and every line ends with "\n".
		Assert.Equal("<Program>\n\t<Name>KABC</Name>\n</Program>\n", xml);
		TXmlString reader = new TXmlString(xml);
		int start = 0, end = 0;
		// Bounds of 0,0 search the whole string. The return value is the index just past the
		// closing tag, here the final newline, and start and end receive the bounds of the
		// content, which then limit the search for Name.
		Assert.Equal(xml.Length - 1, reader.XmlFindField(0, 0, "Program", &start, &end));
		reader.XmlFindField(start, end, "Name", &start, &end);
		Assert.Equal("KABC", xml.Substring(start, end - start));
	}

	[Fact]
	public void FindFieldGivesMinusOneForMissingTagOrTagPastEnd()
	{
		TXmlString reader = new TXmlString("<A>1</A><B>2</B><C>3");
		int start = 0, end = 0;
		// D is missing and C is never closed. B starts at 8, outside the range 0 to 8, and the
		// closing tag of A ends at 8, past the end bound of 4; only a bound of 8 finds A.
		Assert.Equal(-1, reader.XmlFindField(0, 0, "D", &start, &end));
		Assert.Equal(-1, reader.XmlFindField(0, 0, "C", &start, &end));
		Assert.Equal(-1, reader.XmlFindField(0, 8, "B", &start, &end));
		Assert.Equal(-1, reader.XmlFindField(0, 4, "A", &start, &end));
		Assert.Equal(8, reader.XmlFindField(0, 8, "A", &start, &end));
	}

	[Fact]
	public void ChannelProgramsSortFavouriteThenNumberThenName()
	{
		TChannelPrograms programs = new TChannelPrograms();
		programs.Add(new TChannelProgram("Antenna", "8vsb", 533000000, 1, "", "NEWS"));
		programs.Add(new TChannelProgram("Antenna", "8vsb", 533000000, 2, "12.1", "KCBS"));
		programs.Add(new TChannelProgram("Antenna", "8vsb", 533000000, 3, "12", "KNBC"));
		programs.Add(new TChannelProgram("Antenna", "8vsb", 521000000, 4, "5.1", "KABC"));
		programs.Add(new TChannelProgram("Antenna", "8vsb", 521000000, 5, "40", "KFAV") { Favorite = true });
		programs.SortChannelPrograms();
		// Favourites come first, then numbers in numeric order, so 5.1 comes before 12 and 12
		// before 12.1. A program with no number comes last and its Text is the name alone.
		Assert.Equal(new[] { "40 KFAV", "5.1 KABC", "12 KNBC", "12.1 KCBS", "NEWS" }, programs.Cast<TChannelProgram>().Select(program => program.Text));
	}

	[Fact]
	public void SyncDisposesWithNoChannelList()
	{
		// Disposing a sync object that never loaded a channel list does not throw.
		new TWmcSync().Dispose();
	}
}
