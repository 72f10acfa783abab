namespace Workstation.Model.Enums
{
    public enum ClientApplicationType
    {
        DSSApplicationDesktop,
    }

    public enum ClientObjectType
    {
        Grid,
        Chart,
        Cube,
        Dossier,
        LibraryShortcut,
        LocalFile,
        Dataset,
    }
}

namespace Workstation.Model.Domain
{
    using Workstation.Model.Enums;

    /// <summary>
    /// An object the Workstation browses: a dossier, a dataset, a file, a folder.
    /// </summary>
    public interface IWorkstationObject
    {
        ClientObjectType WorkstationObjectType { get; }
    }

    /// <summary>
    /// An object that holds other objects, such as a folder.
    /// </summary>
    public interface IWorkstationContainer : IWorkstationObject
    {
    }
}

namespace Workstation.Model.DTO.UserManagement
{
    /// <summary>
    /// A user or a user group, as the user search lists them.
    /// </summary>
    public interface IUserOrUserGroupDTO
    {
    }

    /// <summary>
    /// A security role granted in a project.
    /// </summary>
    public class SecurityRoleAccessDTO
    {
    }
}
