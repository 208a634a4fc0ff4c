/*
 * Describes one row of the CSV share list, a drive letter and a path, and binds them to columns 0
 * and 1 for CsvHelper.
 */
using CsvHelper.Configuration;
using System;
using System.Linq;

namespace MyShares___C_
{
    public class ShareList
    {
        public string Letter { get; set; }
        public string Path { get; set; }
    }
    public class ShareListMap : ClassMap<ShareList>
    {
        public ShareListMap()
        {
            Map(p => p.Letter, true).Index(0);
            Map(p => p.Path, true).Index(1);
        }
    }
}
