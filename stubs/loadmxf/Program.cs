// Stand-in for the media center's guide loader: exits 0 when the file after -i loads as XML, 1 otherwise.
using System;
using System.IO;
using System.Xml;

public static class Program
{
	public static int Main(string[] args)
	{
		int option = Array.IndexOf(args, "-i");
		if (option < 0)
		{
			return 1;
		}
		try
		{
			using (FileStream file = File.OpenRead(args[option + 1]))
			{
				new XmlDocument().Load(file);
			}
			return 0;
		}
		catch (Exception)
		{
			return 1;
		}
	}
}
