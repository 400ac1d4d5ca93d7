/*
 * Expands placeholders in display text. replaceSpecial splits a string on '#' and passes each
 * piece that starts with '$' to getValue. getValue returns the current date in a given format, a
 * registry value, or an empty string. It also reports through changeable whether the result
 * depends on the clock or the registry, and replaceSpecial ORs these flags across all pieces.
 */
using System;

namespace ThrottleLibrary.Util
{
    public class TextHelper
    {
        public static string getValue(string s, out bool changeable)
        {
            string retorno = "";
            changeable = false;
            // A piece is comma-separated: the kind, then its arguments. "date,HH:mm" formats the
            // current time with "HH:mm".
            string[] separador = s.Split(',');
            // For date and reg, a piece with no comma has no second part, so indexing separador[1]
            // throws.
            if (separador[0].StartsWith("date"))
            {
                retorno = System.DateTime.Now.ToString(separador[1]);
                changeable = true;
            }
            else if (separador[0].StartsWith("reg"))
            {
                object oret = RegHelper.readKey(separador[1]);
                changeable = true;
                // When a third part "date" is present, the registry value is read as 8 bytes and
                // the fourth part gives the output format.
                if (separador.Length > 2)
                {
                    if (separador[2].StartsWith("date"))
                    {
                        try
                        {
                            // The bytes are taken as a tick count. Ticks count from year 1, so
                            // AddYears(1600) shifts the result to the 1601 epoch used by Windows
                            // file times.
                            long value = (long)System.BitConverter.ToUInt64((byte[])oret, 0);
                            System.DateTime date = new System.DateTime(value, System.DateTimeKind.Unspecified);
                            date = date.AddYears(1600);
                            // ToLocalTime treats an Unspecified kind as UTC and converts it to the
                            // device's time zone.
                            date = date.ToLocalTime();
                            retorno = date.ToString(separador[3]);
                        }
                        catch (Exception e)
                        {
                            // retorno is still empty at this point, because it is only set after a
                            // successful parse, so the method returns "".
                            System.Windows.Forms.MessageBox.Show("Error parsing " + retorno + " to date" + e);
                        }
                    }
                }
                else
                {
                    retorno = oret.ToString();
                }
            }
            else if (separador[0].StartsWith("update"))
            {
                // update pieces produce nothing but still mark the text as changeable.
                retorno = "";
                changeable = true;
            }
            return retorno;
        }
        
        public static string replaceSpecial(string s, out bool changeable)
        {
            string salida = "";
            // Example: "Now #$date,HH:mm#" splits into "Now ", "$date,HH:mm" and "". The result is
            // "Now " followed by the formatted time. Pieces without '$' are copied as they are,
            // and the '#' characters themselves are dropped.
            string[] separados = s.Split('#');
            bool par = false;
            changeable = false;
            foreach(string sef in separados)
            {
                if (sef.StartsWith("$"))
                {
                    salida += getValue(sef.Substring(1), out par);
                    // Once any piece is changeable, the whole result is.
                    changeable = changeable || par;
                }
                else
                {
                    salida += sef;
                }
            }
            return salida;
        }
    }
}
