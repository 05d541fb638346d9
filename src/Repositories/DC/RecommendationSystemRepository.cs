using System.Collections.Generic;
using Now.Entities;

namespace Now.Repositories.DC
{
    public class RecommendationSystemRepository
    {
        /// <summary>
        /// The consumers of the recommendation system and their set-up.
        /// </summary>
        public List<RecommendationConsumer> GetConsumersSetUp()
        {
            return DataRepository.Read<RecommendationConsumer>("recommendation-consumers.csv");
        }

        /// <summary>
        /// The recommendations shown to each consumer by day, and how many were clicked and ordered.
        /// </summary>
        public List<RecommendationFigures> GetRecommendationData()
        {
            return DataRepository.Read<RecommendationFigures>("recommendations.csv");
        }
    }
}
