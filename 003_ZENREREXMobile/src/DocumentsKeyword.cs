/*
 * Document keyword whose text form is its Name passed through Text.Trim.
 */
using ZENREREX.Core;
using System;

namespace ZENREREX.Mobile
{
    public class DocumentsKeyword : ObjectBase
    {
        public string Name { get; set; }

        public override string ToString()
        {
            return Text.Trim(Name);
        }
    }
}
