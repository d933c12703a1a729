/*
 * Checks PosDesignSave lookups over a view-settings file. One lookup finds the workspace that is a
 * given device's own profile; the other reports whether the workspace it was copied from now has a
 * higher rev than the rev recorded in basedOn.
 */
using System.Text.Json.Nodes;
using DravaTra.App.Design.Save;
using DravaTra.Design.Model;

namespace DravaTra.Tests.Design;

/// <summary>A device's own profile in the view-settings file and whether its source board moved on.</summary>
public sealed class DesignSaveTests
{
    /// <summary>
    /// dev-1 is till-7's profile, copied from default at basedOnRev, while default itself is at
    /// sourceRev.
    /// </summary>
    private static JsonObject File(int sourceRev, int basedOnRev) => new()
    {
        ["workspaces"] = new JsonObject
        {
            ["default"] = new JsonObject { ["name"] = "Main", ["rev"] = sourceRev },
            ["dev-1"] = new JsonObject
            {
                ["deviceProfile"] = new JsonObject { ["deviceId"] = "till-7" },
                ["basedOn"] = new JsonObject { ["workspaceId"] = "default", ["rev"] = basedOnRev },
            },
        },
    };

    [Fact]
    public void The_profile_of_a_device_is_found_and_its_source_is_ahead_once_edited_after_the_copy()
    {
        var ctx = new PosDesignContext { DeviceId = "till-7" };
        Assert.Equal("dev-1", PosDesignSave.DeviceProfileId(File(3, 3), "till-7"));
        // The source at rev 4 against a copy made from rev 3 gives SourceAhead; equal revs give
        // false.
        Assert.Equal(new PosDesignSaveStatus("dev-1", "default", true), PosDesignSave.Status(File(4, 3), ctx));
        Assert.False(PosDesignSave.Status(File(3, 3), ctx).SourceAhead);
    }

    [Fact]
    public void A_device_without_a_profile_or_an_old_file_has_no_status()
    {
        // A device with no profile gets an all-empty status. A file that has only screenLayout and
        // no workspaces yields null, and a null file yields no profile id.
        Assert.Equal(new PosDesignSaveStatus(null, null, false), PosDesignSave.Status(File(4, 3), new PosDesignContext { DeviceId = "till-9" }));
        Assert.Null(PosDesignSave.WorkspacesRaw(new JsonObject { ["screenLayout"] = new JsonObject() }));
        Assert.Null(PosDesignSave.DeviceProfileId(null, "till-7"));
    }
}
