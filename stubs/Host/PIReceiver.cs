/*
 * Stand-in for the PI receiver: turns its $PSIMP NMEA sentences into the telegram arrays the
 * receiver hands to the fishing gear manager. A sensor definition ($PSIMP,F1) becomes 33 slots,
 * a data sentence ($PSIMP,D1) 17 slots; the sentence itself is the last slot.
 */
using System;
using System.Globalization;

namespace Lornevia.EquipmentManagement.Host
{
    public static class PIReceiver
    {
        /// <summary>
        /// Returns the telegram of a sentence; throws FormatException for one it can't read.
        /// </summary>
        public static object[] ToTelegram(string sentence)
        {
            int end = sentence.LastIndexOf('*');
            string[] fields = (end < 0 ? sentence : sentence.Substring(0, end)).Split(',');
            if (fields[0] != "$PSIMP" || fields.Length < 2)
            {
                throw new FormatException("not a $PSIMP sentence");
            }

            if (fields[1] == "F1" && fields.Length == 22)
            {
                // no, rate, 6 types, 6 channels, 6 offsets
                object[] definition = new object[33];
                definition[0] = Number(fields[2], int.Parse);
                definition[1] = Text(fields[3]);
                for (int i = 0; i < 6; i++)
                {
                    definition[2 + i] = Text(fields[4 + i]);
                    definition[12 + i] = Number(fields[10 + i], int.Parse);
                    definition[22 + i] = Number(fields[16 + i], double.Parse);
                }

                definition[32] = sentence;
                return definition;
            }

            if (fields[1] == "D1" && fields.Length == 18)
            {
                // time, date, type, unit, no, measurement no, channel, value, rate, quality,
                // interference, signal level, noise level, gain, cable, error
                return new object[]
                {
                    Text(fields[2]), Text(fields[3]), Text(fields[4]), Text(fields[5]),
                    Number(fields[6], int.Parse), Number(fields[7], int.Parse), Number(fields[8], int.Parse),
                    Number(fields[9], double.Parse), Number(fields[10], double.Parse), Number(fields[11], int.Parse),
                    Number(fields[12], int.Parse), Number(fields[13], double.Parse), Number(fields[14], double.Parse),
                    Number(fields[15], int.Parse), Number(fields[16], int.Parse), Number(fields[17], int.Parse),
                    sentence
                };
            }

            throw new FormatException("a " + fields[1] + " sentence of " + (fields.Length - 2) + " fields");
        }

        private static object Text(string field)
        {
            return field.Length == 0 ? null : field;
        }

        private static object Number<T>(string field, Func<string, IFormatProvider, T> parse)
        {
            return field.Length == 0 ? null : (object)parse(field, CultureInfo.InvariantCulture);
        }
    }
}
