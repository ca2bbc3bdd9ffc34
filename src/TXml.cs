/*
 * Extracts field text from a held string by searching for a literal open tag and the first close
 * tag after it. It does no parsing of attributes, nesting or escapes. It also builds tab-indented
 * output line by line, which can be returned as a string or written to a file.
 */
using System;
using System.IO;

public unsafe class TXmlString
{
	private string Source;

	public TXmlString(string Source)
	{
		this.Source = Source;
	}

	public int XmlFindField(int SourceStart, int SourceEnd, string FieldName, int* ResultStart, int* ResultEnd)
	{
		if (SourceEnd == 0)
		{
			SourceEnd = Source.Length;
		}
		string openTag = "<" + FieldName + ">";
		int start = Source.IndexOf(openTag, SourceStart);
		if (start < 0)
		{
			return -1;
		}
		if (start >= SourceEnd)
		{
			return -1;
		}
		string closeTag = "</" + FieldName + ">";
		int end = Source.IndexOf(closeTag, start);
		if (end < 0)
		{
			return -1;
		}
		if (end >= SourceEnd)
		{
			return -1;
		}
		*ResultStart = openTag.Length + start;
		*ResultEnd = end;
		// On success the result bounds leave out both tags. The return is the index just past the
		// close tag, so a caller can pass it as the next SourceStart.
		return closeTag.Length + end;
	}
}
public class TXmlOutput
{
	private string Output;

	private int Indent;

	public TXmlOutput()
	{
		Output = "";
		Indent = 0;
	}

	public void WriteField(string Line)
	{
		for (int i = 0; i < Indent; i++)
		{
			Output += "\t";
		}
		Output += Line;
		Output += "\n";
	}

	public void WriteFieldBegin(string Line)
	{
		WriteField(Line);
		Indent = Indent + 1;
	}

	public void WriteFieldEnd(string Line)
	{
		Indent = Indent - 1;
		WriteField(Line);
	}

	public string OutputToString()
	{
		return Output;
	}

	public void OutputToFile(string Filename)
	{
		using (StreamWriter streamWriter = new StreamWriter(Filename))
		{
			streamWriter.Write(Output);
		}
	}
}
