/*
 * Loads particle definitions: each file named in the index's "entries" array is read, built into
 * ParticleData, tagged with its file path and added to the particle catalog, and its JSON is
 * scanned for resources. Validate checks every catalogued particle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TinyJSON;

namespace Alsatix.Monocles
{
    public class ParticleLoader : BaseLoader
    {
        public static void LoadCollection(Variant indexObj, string baseModName, string modName, string path)
        {
            ProxyArray particleFiles = indexObj["entries"] as ProxyArray;
            foreach (var file in particleFiles)
            {
                var fileName = file.ToString();
                LoadParticle(path, fileName, baseModName);
            }
        }

        private static void LoadParticle(string path, string file, String baseModName)
        {
            // Entry names are relative to the index file's directory.
            string filePath = Path.Combine(path, file);
            var variant = ReadJsonFile(filePath);
            // Unlike items, particle names are kept as written, with no mod prefix.
            ParticleData particle = variant.Make<ParticleData>();
            particle.source = filePath;
            Catalog<ParticleData>.Add(particle);
            FindAndLoadResources(variant, baseModName, path);
        }

        public static void Validate(List<ValidationError> errors)
        {
            List<ParticleData> particles = Catalog<ParticleData>.GetAllEntries();

            foreach (ParticleData particle in particles)
            {
                particle.Validate(errors);
            }

        }

    }
}
