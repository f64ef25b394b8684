using System;
using System.Collections.Generic;

namespace CB.Common
{
    // Evaluates a document name pattern, a composite format: {0} batch name, {1} export start, {2}
    // document number, {3} page count, {4} now, {5}... the index values in field order.
    public class EvaluateDocumentName
    {
        public static readonly EvaluateDocumentName Instance = new EvaluateDocumentName();

        public string Evaluate(string pattern, string batchName, DateTime exportStart, int documentNumber, int pageCount, DateTime now, IList<string> indexValues)
        {
            List<object> arguments = new List<object> { batchName, exportStart, documentNumber, pageCount, now };
            arguments.AddRange(indexValues);
            return string.Format(pattern, arguments.ToArray());
        }
    }
}
