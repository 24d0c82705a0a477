using System;

namespace MyNameSpace
{
    class MyFirstGeneratedClass
    {
        public static void main(string[] args)
        {
            // The time is literal text, so every run prints the same moment.
            Console.WriteLine("Hello, the time is now: 1/16/2010 12:02:31 PM");   
            Console.Write(GetDataForTable("Rain"));
            Console.Write(GetDataForTable("Temperatur"));   
        }

        static string GetDataForTable(string table)
        {
            // Empty result means both table writes output nothing.
            return "";
        }

    }
}
