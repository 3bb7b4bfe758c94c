/*
 * A document holding BIM databases. NextDB makes a database for the document; the caller adds it
 * to bimDBs once it is filled.
 */
using System.Collections.Generic;
using ClimateStudio.Objects.BIMElements;

namespace ClimateStudio.Docs
{
    public class CSBIMDoc
    {
        public List<CS3BIMDB> bimDBs = new List<CS3BIMDB>();

        public static CSBIMDoc New()
        {
            return new CSBIMDoc();
        }

        public CS3BIMDB NextDB()
        {
            return new CS3BIMDB();
        }
    }
}
