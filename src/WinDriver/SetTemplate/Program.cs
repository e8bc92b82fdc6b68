/*
 * Sets device property 10 to a template number and returns 0 when the value reads back. It returns
 * -1 if no device opens, -2 on a mismatch and -3 on any exception.
 */
using System;
using IECSimulator.DriverAccess;

namespace SetTemplate
{
    class Program
    {

        static int Main(string[] args)
        {

            var access = new DriverAccessModel();
            if (!access.Valid)
                return -1;

            int template = 1;
            try
            {

                // Without a numeric argument, an existing non-empty value is kept; otherwise
                // template falls back to 1.
                if (args.Length < 1 || !Int32.TryParse(args[0], out template))
                {
                    if (access.ReadProperty(10) != null)
                    {
                        var str = access.ReadProperty(10).ToString();
                        if (!string.IsNullOrEmpty(str))
                        {
                            return 0;
                        }
                    }
                    template = 1;
                }

                access.WriteProperty(template, 10);

                var stored = access.ReadProperty(10);

                // The read-back must be a uint equal to template, so a negative template never
                // matches and returns -2.
                if (!(stored is uint) || (uint)stored != template)
                {
                    return -2;
                }

                return 0;


            }
            catch (Exception)
            {
                return -3;
            }


        }


    }
}
