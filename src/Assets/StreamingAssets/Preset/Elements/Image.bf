<?xml version="1.0" encoding="utf-8"?>
<!DOCTYPE plist PUBLIC "-//Apple//DTD PLIST 1.0//EN" "http://www.apple.com/DTDs/PropertyList-1.0.dtd">
<plist version="1.0">
	<dict>
		<key>thumbnailImageBytes</key>
		<data>iVBORw0KGgoAAAANSUhEUgAAACAAAAASCAIAAAC1qksFAAAAKElEQVR4XmOMiopioCVgYqAxGLWAYACPBtFoEFGeC0dT0WgqGgKpCACxXwEy6a2dDgAAAABJRU5ErkJggg==</data>
		<key>elements</key>
		<array>
			<dict>
				<key>type</key>
				<integer>1</integer>
				<key>type (name)</key>
				<string>Image</string>
				<key>members</key>
				<dict>
					<key>Bytes</key>
					<data>iVBORw0KGgoAAAANSUhEUgAAACAAAAASCAIAAAC1qksFAAAAKElEQVR4XmNcsGABAy0BEwONwagFBAN4NIhGg4jyXDiaikZT0RBIRQBIWQIESsn92AAAAABJRU5ErkJggg==</data>
					<key>Guid</key>
					<string>fa300c9899dd4ab19198b84f3f0228bb</string>
					<key>Type</key>
					<integer>0</integer>
					<key>Caption</key>
					<string />
					<key>ImagePathForDebug</key>
					<string />
					<key>VideoAbsolutePath</key>
					<string />
					<key>VideoRelativePath</key>
					<string />
					<key>VideoThumbnailBytes</key>
					<data />
					<key>VideoDurationMilisec</key>
					<data>AAAAAAAAAAA=</data>
					<key>VideoFileByteLength</key>
					<data>AAAAAAAAAAA=</data>
					<key>VideoId</key>
					<string />
					<key>VideoUrl</key>
					<string />
					<key>VideoService</key>
					<integer>0</integer>
					<key>Clip</key>
					<integer>1</integer>
					<key>Height</key>
					<integer>0</integer>
					<key>LinkToURL</key>
					<false />
					<key>LinkedURL</key>
					<string />
					<key>CropPosition</key>
					<integer>0</integer>
					<key>Common.ElementColor</key>
					<integer>1</integer>
					<key>Common.AnimationModeValue</key>
					<integer>0</integer>
					<key>Common.ScrollModeValue</key>
					<integer>1</integer>
					<key>Common.OverLayFilter</key>
					<false />
					<key>Common.ElementLayout</key>
					<integer>0</integer>
					<key>Common.GridLayout</key>
					<integer>0</integer>
					<key>Common.FrameLayout</key>
					<integer>0</integer>
					<key>Common.GroupColor</key>
					<integer>0</integer>
					<key>Common.VerticalAlign</key>
					<integer>0</integer>
					<key>Common.BackgroundImageBytes</key>
					<data />
					<key>Common.BackgroundImageBlur</key>
					<false />
					<key>Common.BackgroundImageTextColorInverse</key>
					<false />
					<key>Common.BackgroundContentType</key>
					<integer>0</integer>
					<key>Common.VideoAbsolutePath</key>
					<string />
					<key>Common.VideoRelativePath</key>
					<string />
					<key>Common.PresenterText</key>
					<string />
					<key>Common.State.IsExpand</key>
					<true />
				</dict>
			</dict>
		</array>
		<key>category</key>
		<integer>4</integer>
	</dict>
</plist>