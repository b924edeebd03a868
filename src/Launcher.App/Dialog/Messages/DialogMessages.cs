using Launcher.Core.Product.Models;

namespace Launcher.App.Dialog.Messages;

/// <summary>
/// 정보 다이얼로그를 여는 메시지.
/// </summary>
public record OpenAboutDialogMessage();

/// <summary>
/// 오류 다이얼로그를 여는 메시지.
/// </summary>
public record OpenErrorDialogMessage(string Message);

/// <summary>
/// 제품 배포 다이얼로그를 여는 메시지.
/// </summary>
public record OpenProductDeploymentDialogMessage(ProductRemoteInfo RemoteInfo);

/// <summary>
/// 고객 지원 다이얼로그를 여는 메시지.
/// </summary>
public record OpenSupportDialogMessage();

/// <summary>
/// 라이선스 활성화 다이얼로그를 여는 메시지.
/// </summary>
public record OpenLicenseActivationDialogMessage(string ProductCode);

/// <summary>
/// 제품 설치 확인(다운/업그레이드) 다이얼로그를 여는 메시지.
/// </summary>
public record OpenProductInstallationResolveDialogMessage(ProductRemoteInfo RemoteInfo);

/// <summary>
/// 제품 제거 확인 다이얼로그를 여는 메시지.
/// </summary>
public record OpenProductUninstallDialogMessage(
    string ProductCode,
    string ProductName,
    ProductInstallationManifest? Manifest);

/// <summary>
/// 이미지 뷰어 다이얼로그를 여는 메시지.
/// </summary>
public record OpenImageDialogMessage(IReadOnlyList<string> PathsOrUrls, int StartIndex)
{
    /// <summary>
    /// Wraps a single path in a one-item list and opens it at index 0, so callers showing one image
    /// need not build a list.
    /// </summary>
    public OpenImageDialogMessage(string pathOrUrl) : this([pathOrUrl], 0) { }
}
