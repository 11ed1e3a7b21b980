/*
 * Lists the pixel layouts; kUnknown comes first, so its value is zero.
 */
namespace WebRtcCSharp {
public enum ImageFormat {
	kUnknown,
	kI420,
	kRGB24,
	kARGB,
	kBGRA,
	kABGR,
}

}
