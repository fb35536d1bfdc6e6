/*
 * Contract for marking a Driver as dismissed and later asking whether it is.
 */
using ValvoZa.DW.Scanner;
using System.Xml.Serialization;

namespace ValvoZa.DW.UI.Toasters
{
    interface IDismiss
    {
        bool IsDismissed(Driver driver);
        void Dismiss(Driver driver);
    }
}
