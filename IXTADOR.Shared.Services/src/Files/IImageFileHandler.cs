/*
 * Queries image files by path: whether the file exists, its size as a long, its dimensions as an
 * int pair in three variants, and its EXIF rotation in degrees.
 */
using System;

namespace IXTADOR.Shared.Services.Files
{
    public interface IImageFileHandler
    {
        bool Exists(string imagePath);

        long GetSize(string imagePath);

        Tuple<int, int> GetDimentions(string imagePath);

        Tuple<int, int> GetDimensionsFast(string imagePath);

        Tuple<int, int> GetDimensionsFaster(string imagePath);

        int GetExifRotationDegrees(string imagePath);
    }
}
