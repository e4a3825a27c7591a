/*
 * Builds a shelf holding two books and a string-to-count dictionary. It serializes the shelf to an
 * XmlDocument, prints the XML, reads the XML text back, and prints the restored owner, books and
 * counts. Serialize and Deserialize are called in that order, so the printed values come from the
 * round trip and not from the original object.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Com.SellaTo.Utils.AutoSerializer.Xml;

namespace Example
{
	public class Book
	{
		public string Title { get; set; }
		public int Pages { get; set; }
		public DateTime Published { get; set; }
	}

	public class Shelf
	{
		public string Owner { get; set; }
		public List<Book> Books { get; set; }
		public Dictionary<string, int> Counts { get; set; }
	}

	public static class Program
	{
		public static void Main()
		{
			Shelf shelf = new Shelf();
			shelf.Owner = "Ada";
			shelf.Books = new List<Book>();
			shelf.Books.Add(new Book { Title = "Notes", Pages = 120, Published = new DateTime(1843, 9, 1) });
			shelf.Books.Add(new Book { Title = "Letters", Pages = 64, Published = new DateTime(1851, 3, 4) });
			shelf.Counts = new Dictionary<string, int>();
			shelf.Counts["read"] = 1;
			shelf.Counts["unread"] = 1;

			XmlDocument xml = AutoXmlSerializer.Serialize(shelf);
			Console.WriteLine(xml.OuterXml);

			// No target type is passed here, so the class comes from the className attribute that
			// Serialize wrote on the root. The result is typed object and must be cast.
			Shelf back = (Shelf)AutoXmlSerializer.Deserialize(xml.OuterXml);
			Console.WriteLine(string.Format("Owner: {0}", back.Owner));
			foreach (Book book in back.Books)
			{
				Console.WriteLine(string.Format("Book: {0}, {1} pages, published {2:yyyy-MM-dd}", book.Title, book.Pages, book.Published));
			}
			foreach (KeyValuePair<string, int> count in back.Counts)
			{
				Console.WriteLine(string.Format("Count: {0} = {1}", count.Key, count.Value));
			}
		}
	}
}
