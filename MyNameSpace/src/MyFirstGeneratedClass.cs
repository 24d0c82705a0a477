/*
 * Prints the current local time, then writes table data for two names with Write, which adds no
 * line break.
 */
using System;

namespace MyNameSpace
{
    class MyFirstGeneratedClass
    {
        public static void Main(string[] args)
        {
            Console.WriteLine("Hello, the time is now: " + DateTime.Now);   
            Console.Write(GetDataForTable("Rain"));
            Console.Write(GetDataForTable("Temperatur"));   
        }

        static string GetDataForTable(string table)
        {
            // Returns an empty string for any name, so neither write in Main produces output.
            return "";
        }

    }
}
