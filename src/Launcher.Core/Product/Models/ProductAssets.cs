namespace Launcher.Core.Product.Models;

/// <summary>
/// 제품 에셋 정보 (다국어 이름, 설명, 아이콘 경로, 스크린샷)
/// </summary>
/// <param name="LocNames">제품명 다국어 문자열</param>
/// <param name="Description">제품 설명 다국어 문자열</param>
/// <param name="IconPath">아이콘 파일 경로</param>
/// <param name="ScreenshotPaths">스크린샷 경로 목록</param>
public sealed record ProductAssets(
    LocStrings LocNames,
    LocStrings Description,
    string IconPath,
    System.Collections.Generic.IReadOnlyList<string> ScreenshotPaths
);
