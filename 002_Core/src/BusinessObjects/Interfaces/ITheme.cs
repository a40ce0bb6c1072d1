/*
 * Describes a theme record: its ID, display and real names, image and file URLs, owning category,
 * hash, date and rate.
 */
using System;

namespace Core.BusinessObjects.Interfaces
{
    public interface ITheme
    {
        int ID { get; set; }
        string Name { get; set; }
        string RealThemeName { get; set; }
        string UrlImage { get; set; }
        string UrlFile { get; set; }
        int CategoryID { get; set; }
        string Hash { get; set; }
        DateTime Date { get; set; }
        int Rate { get; set; }
    }
}
