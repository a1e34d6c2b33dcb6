namespace c
{
    public class VExporterOptions
    {
        public class AnimInfo
        {
            // A clip's source; its number is the clip's type option.
            public enum Type
            {
                ANIMATION_SOURCE_BONE,
                ANIMATION_SOURCE_MUSCLE,
                ANIMATION_SOURCE_MORPH
            };
        };
    };
}
