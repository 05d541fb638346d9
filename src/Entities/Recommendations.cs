/*
 * Per-consumer recommendation settings, and dated counts of recommendations shown, clicked and
 * ordered for one consumer, linked by the Consumer string.
 */
using System;

namespace Now.Entities
{
    public class RecommendationConsumer
    {
        public string Consumer { get; set; }

        public bool Enabled { get; set; }

        public string Algorithm { get; set; }

        public int MaxItems { get; set; }
    }

    public class RecommendationFigures
    {
        public DateTime Date { get; set; }

        public string Consumer { get; set; }

        public int Shown { get; set; }

        public int Clicked { get; set; }

        public int Ordered { get; set; }
    }
}
