using System.IO.Ports;

namespace PLoader
{
	// The module's shared state, used by Form1 and the logger link.
	static class Module1
	{
		public static SerialPort rs_port_new = new SerialPort();
		public static string nazwa_portu_com;
		// Every serial port name present at startup, joined into one string.
		public static string porty_niebazowe = "";
		// The firmware image: up to 128001 copied bytes, their 0xFF padding and the extra page
		// that wyslij_program sends after the counted ones (502 pages of 256 bytes).
		public static byte[] bajty = new byte[128512];
		public static byte wersja_urzadzenia;
		public static int ilosc_stron;
		public static byte[] wysylana_zawartosc_strony = new byte[256];
		public static bool jest_odpowiedz;
		// Milliseconds wyslij_program waits for the logger's reply to a page.
		public static int czas_delaya_rsa = 200;
		public static RS485 rs = new RS485();
	}
}
