/*
 * Writes a dBase table beside a .shp path with FlatDatabase and reads it back through DBFReader.
 * DBFReader locates the .dbf from the .shp name and returns each record as "FIELD: value" lines.
 */
using System.IO;
using FlatDatabase;
using Xunit;

namespace Tests
{
    public class FlatDatabaseTests
    {
        [Fact]
        public void TableWrittenByFileReadsBackByRecord()
        {
            string shp = AddIn.TempFile(".shp");
            ColumnInfo name = new ColumnInfo { Name = "NAME", DataType = typeof(string), Length = 10 };
            ColumnInfo note = new ColumnInfo { Name = "NOTE", DataType = typeof(string), Length = 20 };
            FlatDatabase.DBase.File dbFile = new FlatDatabase.DBase.File();
            Assert.True(dbFile.Create(Path.ChangeExtension(shp, ".dbf"), new[] { name, note }));
            // The third name is longer than NAME's 10 characters, so it reads back as "A name
            // far". Its note, "about A name far too long", is cut to the 20 characters "about A
            // name far too".
            string[] names = { "Alpha", "Beta", "A name far too long" };
            foreach (string s in names)
            {
                dbFile.AppendRecord();
                dbFile.WriteField(name, s);
                dbFile.WriteField(note, "about " + s);
                dbFile.SaveRecord();
            }
            dbFile.Close();
            // A second Close must not throw for the test to go on.
            dbFile.Close();

            DBFReader reader = new DBFReader();
            reader.OpenSHP(shp);
            Assert.Equal("NAME: Alpha\r\nNOTE: about Alpha", reader.FetchMemo(0));
            Assert.Equal("NAME: Beta\r\nNOTE: about Beta", reader.FetchMemo(1));
            Assert.Equal("NAME: A name far\r\nNOTE: about A name far too", reader.FetchMemo(2));
            // Indexes past the last record, up to uint.MaxValue, give an empty string.
            Assert.Equal("", reader.FetchMemo(3));
            Assert.Equal("", reader.FetchMemo(uint.MaxValue));
            File.Delete(Path.ChangeExtension(shp, ".dbf"));
        }

        [Fact]
        public void ShapefileWithoutTableGivesEmptyNotes()
        {
            DBFReader reader = new DBFReader();
            // FetchMemo gives an empty string both before any OpenSHP call and for a .shp path
            // with no .dbf beside it.
            Assert.Equal("", reader.FetchMemo(0));
            reader.OpenSHP(AddIn.TempFile(".shp"));
            Assert.Equal("", reader.FetchMemo(0));
        }
    }
}
