/*
 * Exception for a failed query that carries a QueryProblem naming the kind of failure; Problem can
 * still be changed after construction.
 */
using System;

namespace Selroto.FenleRio.Client
{
    public class QueryException : Exception
    {
        public enum QueryProblem
        {
            NotClassified,
            NoResponse, // Got not reply from Viz, not partial response.
            UnsupportedQuery,
            UnableToCapture,
            OutOfSequence,
        }

        public QueryException(string message, QueryProblem problem)
            : base(message)
        {
            Problem = problem;
        }

        public QueryProblem Problem { get; set; }
    }
}
