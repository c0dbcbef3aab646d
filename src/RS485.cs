namespace PLoader
{
	// The link to the logger through the base station, on Module1.rs_port_new.
	// A frame is adres, the page number (high byte, low byte), the 256 bytes of the page and a
	// check byte; the logger's reply is adres, the page number (high byte, low byte) and a check
	// byte. A check byte is the low byte of the sum of the bytes before it.
	class RS485
	{
		public byte adres;
		private short strona;

		public void wyslij_strone(short nr)
		{
			byte[] ramka = new byte[260];
			ramka[0] = adres;
			ramka[1] = (byte)(nr >> 8);
			ramka[2] = (byte)nr;
			Module1.wysylana_zawartosc_strony.CopyTo(ramka, 3);
			ramka[259] = suma(ramka, 0, 259);
			strona = nr;
			Module1.rs_port_new.Write(ramka, 0, ramka.Length);
		}

		// Reads only what has arrived, and sets Module1.jest_odpowiedz for a reply from adres to
		// the page sent last.
		public void odbierz_ramke()
		{
			int n = Module1.rs_port_new.BytesToRead;
			if (n == 0)
				return;
			byte[] buf = new byte[n];
			n = Module1.rs_port_new.Read(buf, 0, n);
			for (int i = 0; i + 4 <= n; i++)
			{
				if (buf[i] == adres && buf[i + 1] == (byte)(strona >> 8) && buf[i + 2] == (byte)strona && buf[i + 3] == suma(buf, i, 3))
					Module1.jest_odpowiedz = true;
			}
		}

		private static byte suma(byte[] buf, int od, int ile)
		{
			int s = 0;
			for (int i = od; i < od + ile; i++)
				s += buf[i];
			return (byte)s;
		}
	}
}
