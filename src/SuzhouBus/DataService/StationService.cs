using System.Collections.Generic;
using System.Linq;

namespace SuzhouBus.DataService
{
    /// <summary>
    /// Saved stations are keyed by SId and Number, as BusLineInfo keys them; each call opens and
    /// disposes its own data context, so returned entities are detached.
    /// </summary>
    public static class StationService
    {
        public static void Save(this Station station)
        {
            using (BusDataContext context = new BusDataContext())
            {
                // Saving a station again replaces it instead of adding a duplicate.
                context.Station.DeleteAllOnSubmit(context.Station.Where(s => s.SId == station.SId && s.Number == station.Number));
                context.Station.InsertOnSubmit(station);
                context.SubmitChanges();
            }
        }
        public static IList<Station> GetAll()
        {
            using (BusDataContext context = new BusDataContext())
            {
                return context.Station.ToList();
            }
        }
        public static void Delete(this Station station)
        {
            using (BusDataContext context = new BusDataContext())
            {
                context.Station.DeleteAllOnSubmit(context.Station.Where(s => s.SId == station.SId && s.Number == station.Number));
                context.SubmitChanges();
            }
        }
    }
}
