// Stand-in for ReadWriteCsv (CsvFileReader, CsvRow): reading hands on to the CsvHelper package.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using CsvHelper;
using CsvHelper.Configuration;

namespace ReadWriteCsv
{
	/// <summary>One row's cells.</summary>
	public class CsvRow : List<string>
	{
	}

	public class CsvFileReader
	{
		private readonly CsvParser m_parser;

		public CsvFileReader(Stream stream)
		{
			// A stray quote inside an unquoted cell is kept as text.
			m_parser = new CsvParser(new StreamReader(stream), new CsvConfiguration(CultureInfo.InvariantCulture) { BadDataFound = null });
		}

		/// <summary>Fills row with the next row's cells; false at the end of the stream.</summary>
		public bool ReadRow(CsvRow row)
		{
			if (!m_parser.Read())
				return false;
			row.Clear();
			row.AddRange(m_parser.Record);
			return true;
		}
	}
}
