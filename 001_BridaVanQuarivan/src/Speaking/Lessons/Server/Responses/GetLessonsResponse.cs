/*
 * JSON shape of a lesson-list response. Lessons starts empty, and a non-blank Error marks a
 * failure.
 */
using System.Collections.Generic;
using BridaVan.Quarivan.Speaking.Lessons.Models;

namespace BridaVan.Quarivan.Speaking.Lessons.Server.Responses
{
    public class GetLessonsResponse
    {
        public List<Lesson> Lessons { get; set; }
        public string Error { get; set; }

        public GetLessonsResponse()
        {
            Lessons = new List<Lesson>();
        }
    }
}
