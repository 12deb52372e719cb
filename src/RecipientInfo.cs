/*
 * One collected recipient: display name, address and Outlook recipient type.
 */
using System;

namespace QuadaTor
{
    class RecipientInfo
    {
        public string Name;
        public string Address;
        public int Type; //Microsoft.Office.Interop.Outlook.OlMailRecipientType
    }
}
