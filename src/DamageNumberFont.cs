/*
 * Swaps the damage number material's texture for a sheet read from an embedded PNG, and narrows
 * the X start size of the particle systems drawing with that material so each glyph cell matches
 * the sheet's aspect. Update drives it each frame: with monospace on, it applies once per new
 * DamageNumberManager instance; with it off, it puts the saved texture back and widens the
 * particles again. The manager, material and original texture are shared static state set by Apply
 * and cleared by Restore, while the sheet is loaded at most once.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SevenUI
{
    // Swaps the damage number material's texture for a sheet shipped in the DLL, and
    // narrows the particles that draw with it to the sheet's cell aspect. Turning it off
    // puts the game's texture and particle sizes back.
    internal static class DamageNumberFont
    {
        // A PNG shipped in the DLL.
        private const string SheetResource = "SevenUI.textures.DamageNumbers.png";

        private const string SheetProperty = "_MainTex";
        private const string CharacterLimitProperty = "_CharacterLimit";

        // The sheet's cell width against its height. Particles are only rescaled when their
        // width is close to the game's or to the fitted one.
        public const float CellAspect = 0.7109375f;
        private const float AspectTolerance = 0.01f;

        private static Texture2D sheet;
        private static bool sheetLoaded;
        private static RoR2.DamageNumberManager manager;
        private static Material material;
        private static Texture original;

        // True while the sheet is on the current manager's material.
        public static bool Applied => manager
            && manager == RoR2.DamageNumberManager.instance
            && material
            && sheet
            && material.GetTexture(SheetProperty) == sheet;

        // Called every frame, so a new manager is picked up and turning it off restores the
        // game's material.
        public static void Update(bool monospace)
        {
            if (monospace)
            {
                // A failed Apply leaves manager unchanged, so it is tried again on the next frame.
                if (RoR2.DamageNumberManager.instance != manager)
                {
                    Apply();
                }
            }
            else if (material)
            {
                Restore();
            }
        }

        // The particle systems that draw with the given material.
        public static IEnumerable<(ParticleSystem particles, ParticleSystemRenderer renderer)> Drawing(Material numbers)
        {
            // FindObjectsOfTypeAll also returns inactive objects and loaded assets, so prefab
            // particle systems sharing the material are caught, not only live ones.
            foreach (ParticleSystemRenderer renderer in Resources.FindObjectsOfTypeAll<ParticleSystemRenderer>())
            {
                if (renderer.sharedMaterial != numbers)
                {
                    continue;
                }

                ParticleSystem particles = renderer.GetComponent<ParticleSystem>();

                if (particles)
                {
                    yield return (particles, renderer);
                }
            }
        }

        public static float CellsWide(ParticleSystem particles)
        {
            ParticleSystem.MainModule main = particles.main;
            float height = main.startSizeYMultiplier;

            // Width over height of the 3D start size. It is 0 when the size isn't 3D or the height
            // isn't positive.
            return main.startSize3D && height > 0f ? main.startSizeXMultiplier / height : 0f;
        }

        private static void Apply()
        {
            RoR2.DamageNumberManager manager = RoR2.DamageNumberManager.instance;
            ParticleSystemRenderer renderer = manager ? manager.GetComponent<ParticleSystemRenderer>() : null;

            if (!renderer || !renderer.sharedMaterial)
            {
                return;
            }

            Texture2D sheet = Sheet();

            if (!sheet)
            {
                return;
            }

            Material numbers = renderer.sharedMaterial;

            // The texture is saved only when it isn't already the sheet, so applying twice never
            // records the sheet as the original.
            if (numbers.GetTexture(SheetProperty) != sheet)
            {
                original = numbers.GetTexture(SheetProperty);
                numbers.SetTexture(SheetProperty, sheet);
            }

            material = numbers;
            Fit(numbers, CellAspect);
            DamageNumberFont.manager = manager;
        }

        private static void Restore()
        {
            Fit(material, 1f);

            // The original goes back only while the material still holds the sheet, so a texture
            // set by something else in between is left in place.
            if (original && material.GetTexture(SheetProperty) == sheet)
            {
                material.SetTexture(SheetProperty, original);
            }

            manager = null;
            material = null;
            original = null;
        }

        private static void Fit(Material numbers, float cellAspect)
        {
            float limit = numbers.GetFloat(CharacterLimitProperty);
            // With a limit of 8, target is 5.6875 when fitting and 8 when restoring.
            float target = limit * cellAspect;

            foreach (var (particles, renderer) in Drawing(numbers))
            {
                float wide = CellsWide(particles);

                // Only particles at the game's width (limit) or the fitted width (limit ×
                // CellAspect) are touched, so other systems sharing the material keep their size.
                if (Mathf.Abs(wide - limit) >= AspectTolerance && Mathf.Abs(wide - limit * CellAspect) >= AspectTolerance)
                {
                    continue;
                }

                if (Mathf.Abs(wide - target) < AspectTolerance)
                {
                    continue;
                }

                // Fitting from 8 to 5.6875 scales by 0.7109375, and restoring from 5.6875 to 8
                // scales by about 1.4066. Min and max particle size follow, so their screen-size
                // clamps shrink and grow by the same ratio.
                float scale = target / wide;
                ParticleSystem.MainModule main = particles.main;

                main.startSizeXMultiplier *= scale;
                renderer.minParticleSize *= scale;
                renderer.maxParticleSize *= scale;
            }
        }

        private static Texture2D Sheet()
        {
            if (sheetLoaded)
            {
                return sheet;
            }

            // Set before loading, so a missing or unreadable PNG is logged once, and later calls
            // return null without trying again.
            sheetLoaded = true;

            byte[] png = UiFactory.ReadResource(SheetResource);

            if (png == null)
            {
                SevenUIPlugin.Log.LogError("The damage number sheet " + SheetResource + " is missing from the DLL");
                return null;
            }

            // LoadImage resizes the texture from 2×2 to the PNG's size, and passing true drops the
            // CPU-side copy after upload.
            Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);

            if (!texture.LoadImage(png, true))
            {
                SevenUIPlugin.Log.LogError("The damage number sheet couldn't be loaded");
                return null;
            }

            texture.name = "SevenUIDamageNumbers";

            texture.filterMode = FilterMode.Bilinear;
            // Clamp keeps cells on the sheet's border from sampling pixels from the opposite edge.
            texture.wrapMode = TextureWrapMode.Clamp;

            sheet = texture;
            return sheet;
        }
    }
}
