/*
 * Reads and writes BusLine rows through a new BusDataContext for each call, disposing it
 * afterward, with Href acting as the key.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SuzhouBus.DataService
{
    public static class BusLineService
    {
        public static void Save(this BusLine busline)
        {
            using (BusDataContext context = new BusDataContext())
            {
                // Deleting matching rows and inserting in one SubmitChanges means saving the same
                // line twice leaves one row.
                context.BusLine.DeleteAllOnSubmit(context.BusLine.Where(b => b.Href == busline.Href));
                context.BusLine.InsertOnSubmit(busline);
                context.SubmitChanges();
            }
        }
        public static IList<BusLine> GetByHrefs(List<string> href)
        {
            IList<BusLine> busline;
            using (BusDataContext context = new BusDataContext())
            {
                // An empty href list gives an empty result.
                busline = context.BusLine.Where(s => href.Contains(s.Href)).ToList();
            }
            // ToList has already run the query, so the result is usable after the context is
            // disposed.
            return busline;
        }
        internal static IList<BusLine> GetAll()
        {
            using (BusDataContext context = new BusDataContext())
            {
                return context.BusLine.ToList();
            }
        }
        public static void Delete(this BusLine busline)
        {
            using (BusDataContext context = new BusDataContext())
            {
                // Matches by Href, so an instance loaded elsewhere still finds its stored rows.
                context.BusLine.DeleteAllOnSubmit(context.BusLine.Where(b => b.Href == busline.Href));
                context.SubmitChanges();
            }
        }
    }
}
