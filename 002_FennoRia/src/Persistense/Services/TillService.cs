/*
 * Works out the till's business date: before a configured cut-off time of day, the date is still
 * the previous day. The cut-off comes from a "HORA LIMITE" configuration row, taken first from the
 * global section at station 0 and, failing that, from the options of the configured station.
 */
using FennoRia.Infrastructure;
using FennoRia.Persistense.Context;
using FennoRia.Persistense.Models;

namespace FennoRia.Persistense.Services
{
    public class TillService : ITillService
    {
        private readonly VelsaToContext _context;
        private readonly IZSConfiguration _config;

        public TillService(IZSConfiguration config)
        {
            _context = new VelsaToContext(config);
            _config = config;
        }

        private Configposto GetConfigStation(int station, string section)
        {
            return _context.Configpostos
                .AsQueryable()
                .Where(model => model.Posto == station && model.Seccao == section && model.Chave == "HORA LIMITE")
                .FirstOrDefault();
        }

        /// <summary>
        /// Only hour and minute of the parsed value are kept. With a cut-off of 04:30, 02:10 gives
        /// yesterday and 05:00 gives today. With no row or an empty value, the cut-off is 00:00, so
        /// almost any time gives today.
        /// </summary>
        public DateTime GetCurrentDate()
        {
            var SecsLimit = new TimeOnly(0, 0);

            int station = 0;

            var record = GetConfigStation(station, "GLOBAL");

            if (record == null)
            {
                station = _config.Station;

                record = GetConfigStation(station, "OPCOES");
            }

            if (record != null
                && !string.IsNullOrEmpty(record.Valor))
            {
                var date = DateTime.Parse(record.Valor);

                SecsLimit = new TimeOnly(date.Hour, date.Minute);
            }

            var now = TimeOnly.FromDateTime(DateTime.Now);

            // The comparison is strict: at exactly the cut-off time, the previous day is returned.
            if (now > SecsLimit)
            {
                return DateTime.Now.Date;
            }
            return DateTime.Now.Date.AddDays(-1).Date;
        }
    }
}
