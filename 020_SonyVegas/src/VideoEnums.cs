namespace Sony.Vegas {
    // Summary:
    //     Specifies a properties dialog.
    public enum VideoPropertiesType : int {
        // Summary:
        //     No properties dialog box.
        None = 0,
        //
        // Summary:
        //     Specifies the Project Properties dialog box.
        Project = 1,
        //
        // Summary:
        //     Specifies the Preview dialog box.
        Preview = 2,
        //
        // Summary:
        //     Specifies one of the Properties dialog boxes.
        Stream = 3,
        //
        // Summary:
        //     Specifies a event properties dialog box.
        Event = 4
    }

    // Summary:
    //     Specifies render quality.
    public enum  VideoRenderQuality : int {
        //
        // Summary:
        //     Draft quality.
        Draft = 1,
        //
        // Summary:
        //     Preview quality.
        Preview = 2,
        //
        // Summary:
        //     Good quality.
        Good = 3,
        //
        // Summary:
        //     Best quality.
        Best = 4
    }

    // Summary:
    //     Specifies to resample the image.
    public enum VideoResampleMode : int {
        // Summary:
        //     Resample based on project size, source size, source quality, and output
        //     size.
        Smart = 0,
        //
        // Summary:
        //     Always resample.
        Force = 1,
        //
        // Summary:
        //     Never resample.
        Disable = 2,
    }
}
