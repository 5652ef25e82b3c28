<?xml version="1.0" encoding="utf-8"?>
<!DOCTYPE plist PUBLIC "-//Apple//DTD PLIST 1.0//EN" "http://www.apple.com/DTDs/PropertyList-1.0.dtd">
<plist version="1.0">
	<dict>
		<key>thumbnailImageBytes</key>
		<data>iVBORw0KGgoAAAANSUhEUgAAACAAAAASCAIAAAC1qksFAAAAKElEQVR4XmM8UbGAgZaAiYHGYNQCggE8GkSjQUR5LhxNRaOpaAikIgBIgQIENpOwmQAAAABJRU5ErkJggg==</data>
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
					<string>00184058d1fc4614a0953331ec63c279</string>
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
					<integer>2</integer>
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
			<dict>
				<key>type</key>
				<integer>0</integer>
				<key>type (name)</key>
				<string>Text</string>
				<key>members</key>
				<dict>
					<key>ContentText</key>
					<string>Work</string>
					<key>ContentTextBullet</key>
					<integer>0</integer>
					<key>Caption</key>
					<string>Year</string>
					<key>CaptionBullet</key>
					<integer>0</integer>
					<key>ContentTextFontType</key>
					<integer>0</integer>
					<key>CaptionFontColor</key>
					<integer>0</integer>
					<key>TextSize</key>
					<integer>1</integer>
					<key>TextAlignment</key>
					<integer>0</integer>
					<key>TextVerticalAlignment</key>
					<integer>1</integer>
					<key>TextHeight</key>
					<integer>1</integer>
					<key>LinkToURL</key>
					<false />
					<key>LinkedURL</key>
					<string />
					<key>Common.ElementColor</key>
					<integer>1</integer>
					<key>Common.AnimationModeValue</key>
					<integer>0</integer>
					<key>Common.ScrollModeValue</key>
					<integer>1</integer>
					<key>Common.OverLayFilter</key>
					<false />
					<key>Common.ElementLayout</key>
					<integer>2</integer>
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
		<integer>12</integer>
	</dict>
</plist>