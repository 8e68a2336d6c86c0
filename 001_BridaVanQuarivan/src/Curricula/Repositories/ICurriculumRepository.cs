/*
 * Contract for reading a course's chapters and saving a chapter list.
 */
using BridaVan.Quarivan.Shared.Models;
using System.Collections.Generic;

namespace BridaVan.Quarivan.Curricula.Repositories
{
    public interface ICurriculumRepository
    {
        List<Chapter> GetChapters(Course course);

        void Save(List<Chapter> chapters);
    }
}
